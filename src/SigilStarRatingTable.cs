using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pass mark and star tiers for a drawn sigil; accuracy below the pass mark burns the scroll.
/// </summary>
[Serializable]
public class SigilStarRatingTable
{
    [Tooltip("Минимальная точность (%), при которой свиток не сгорает.")]
    [Range(0, 100)]
    [SerializeField] private int minPassPercent = 70;

    [Tooltip("Ступени звёзд по точности.")]
    [SerializeField] private List<SigilStarTier> tiers = new List<SigilStarTier>
    {
        new SigilStarTier { minPercent = 70, stars = 1 },
        new SigilStarTier { minPercent = 80, stars = 2 },
        new SigilStarTier { minPercent = 90, stars = 3 }
    };

    public int MinPassPercent => minPassPercent;

    /// <summary>
    /// Accuracy is a fraction 0…1; the most stars of all tiers reached is given, so the tier order
    /// does not matter, and 0 when none is reached.
    /// </summary>
    public int GetStars(float accuracy01)
    {
        int stars = 0;
        foreach (SigilStarTier tier in tiers)
        {
            if (accuracy01 * 100f >= tier.minPercent)
                stars = Mathf.Max(stars, tier.stars);
        }

        return stars;
    }
}
