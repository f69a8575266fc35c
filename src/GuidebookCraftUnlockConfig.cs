/*
 * Inspector-edited list of craft rules, each naming a guidebook entry to unlock when a crafted
 * scroll's element and the ink used match it. EvaluateAndUnlock checks its arguments and then
 * tests every rule, so one craft can unlock several pages; entries that are already open are
 * skipped inside Guidebook.UnlockEntry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Правила открытия страниц гайдбука при крафте. Редактируется в Inspector:
/// список правил «стихия + чернила» с ассетом <see cref="EntryDefinition"/> для страницы.
/// </summary>
[CreateAssetMenu(fileName = "GuidebookUnlockOnCraft", menuName = "Guidebook/Unlock On Craft Rules")]
public class GuidebookCraftUnlockConfig : ScriptableObject
{
    [Serializable]
    public class Rule
    {
        public ElementType mainElement;
        public Ink ink;

        [Tooltip("Какую страницу разблокировать")]
        public EntryDefinition entry;

        /// <summary>
        /// When off, the rule matches any element.
        /// </summary>
        [Tooltip("Если включено — только при этой стихии свитка (от чернил)")]
        public bool requireSpecificElement = true;

        /// <summary>
        /// When both flags are off, the rule unlocks its entry on every craft that reaches
        /// evaluation.
        /// </summary>
        [Tooltip("Если включено — только при этих чернилах (ссылка на ассет, не цвет)")]
        public bool requireSpecificInk = true;
    }

    [SerializeField]
    private List<Rule> rules = new List<Rule>();

    public void EvaluateAndUnlock(Scroll scroll, SigilSymbol sigil, Ink ink, Guidebook guidebook)
    {
        if (guidebook == null || scroll == null || sigil == null || rules == null)
            return;

        // The sigil is only null-checked; matching uses the scroll's element and the ink.
        EvaluateRules(guidebook, scroll.ElementType, ink);
    }

    private void EvaluateRules(Guidebook guidebook, ElementType craftedElement, Ink craftedInk)
    {
        foreach (var r in rules)
        {
            if (r == null || r.entry == null)
                continue;

            if (r.requireSpecificElement && craftedElement != r.mainElement)
                continue;

            if (r.requireSpecificInk)
            {
                // The ink is compared by asset reference, so a different ink asset with the same
                // colour does not match.
                if (craftedInk == null || r.ink == null || r.ink != craftedInk)
                    continue;
            }

            guidebook.UnlockEntry(r.entry.Id);
        }
    }
}
