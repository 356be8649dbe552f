/*
 * On start, plays one clip chosen at random, with each entry's chance proportional to its weight.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RandomAnimation : MonoBehaviour
{
    [System.Serializable]
    private class AnimGroup
    {
        public AnimationClip m_clip;
        public float m_weight = 10f;
    }
    [SerializeField, WeightedArray("m_weight", "m_clip")]
    private List<AnimGroup> m_animations = null;

    void Start()
    {
        float total = 0f;
        m_animations.ForEach(item => total += item.m_weight);

        // With weights 10 and 30 the total is 40: a roll of 10 or less picks the first entry
        // (25%), and any other roll picks the second.
        float rand = UnityEngine.Random.value * total;
        float randW = 0f;
        foreach (var item in m_animations)
        {
            randW += item.m_weight;
            if (rand <= randW)
            {
                PowerTools.SpriteAnim anim = GetComponent<PowerTools.SpriteAnim>();
                if (anim != null && item.m_clip != null)
                {
                    anim.Play(item.m_clip);
                }
                break;
            }
        }
    }
}
