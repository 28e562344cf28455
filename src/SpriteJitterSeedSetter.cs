/*
 * Gives each SpriteRenderer three random shader seeds from 0 to 1000 through a
 * MaterialPropertyBlock, so instances that share one material can differ without creating material
 * copies. The seeds are set in Awake, set again on every OnEnable, and can be regenerated from the
 * context menu.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class SpriteJitterSeedSetter : MonoBehaviour
{
    private static readonly int SeedAID = Shader.PropertyToID("_SeedA");
    private static readonly int SeedBID = Shader.PropertyToID("_SeedB");
    private static readonly int SeedCID = Shader.PropertyToID("_SeedC");

    private SpriteRenderer sr;
    private MaterialPropertyBlock mpb;

    void Awake()
    {
        sr = GetComponent<SpriteRenderer>();
        mpb = new MaterialPropertyBlock();
        ApplySeeds();
    }

    void OnEnable() => ApplySeeds(); // 可选：复用对象池时重新落细菌种子

    [ContextMenu("Regenerate Seeds")]
    void ApplySeeds()
    {
        sr.GetPropertyBlock(mpb);              // 先吃掉已有属性（比如 Sprite 渲染）
        mpb.SetFloat(SeedAID, Random.value * 1000f);
        mpb.SetFloat(SeedBID, Random.value * 1000f);
        mpb.SetFloat(SeedCID, Random.value * 1000f);
        sr.SetPropertyBlock(mpb);              // 此实例独享这些种子
    }
}
