/*
 * Starts crafting through the level controller one frame after being interacted with.
 */
using System.Collections;
using UnityEngine;

public class CraftInteraction : MonoBehaviour, IInteractable
{
    public void Interact()
    {
        StartCoroutine(DelayedStart());
    }

    private IEnumerator DelayedStart()
    {
        yield return null; // пропустить первый кадр
        LevelController.Instance.StartCraft();
    }
}
