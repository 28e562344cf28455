using UnityEngine;

/// <summary>
/// 所有 Manager 的基类。
/// </summary>
public abstract class ManagerBase : MonoBehaviour
{
    /// <summary>
    /// GameManager calls this once from its Awake for each direct manager, before any OnUpdate.
    /// </summary>
    public virtual void Init()
    {
        Debug.Log(this.GetType().Name + " Init");
    }

    /// <summary>
    /// 多到用不过来的 Update 方法接口
    /// </summary>
    public virtual void OnUpdate() { }
    /// <summary>
    /// 多到用不过来的 FixedUpdate 方法接口
    /// </summary>
    public virtual void OnFixedUpdate() { }
    /// <summary>
    /// 多到用不过来的 LateUpdate 方法接口
    /// </summary>
    public virtual void OnLateUpdate() { }

    /// <summary>
    /// GameManager.OnDestroy calls this after it has already cleared GameManager.Instance.
    /// </summary>
    public virtual void Release()
    {
        Debug.Log(this.GetType().Name + " Release");
    }
}
