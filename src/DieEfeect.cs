/*
 * Spawns an active copy of particle at the position sent with each OtherDie broadcast; data must
 * be a boxed Vector3.
 */
using UnityEngine;

public class DieEfeect : MonoBehaviour
{
    public GameObject particle;
    
    private void Start()
    {
        GameManager.Instance.GetManager<BroadcastManager>().Subscribe(Die);
    }

    [Broadcast("OtherDie")]
    private void Die(object data)
    {
        var position = (Vector3)data;
        GameObject particleObj = Instantiate(particle, position, Quaternion.identity);
        particleObj.SetActive(true);
    }
}
