/*
 * On click, waits one frame and then asks CustomerManager to try sleeping; does nothing if no
 * CustomerManager instance exists.
 */
using System.Collections;
using UnityEngine;

public class NextDayInteraction : MonoBehaviour, IInteractable
{
    public void Interact()
    {
        StartCoroutine(DelayedStart());
    }

    private IEnumerator DelayedStart()
    {
        yield return null;

        if (CustomerManager.Instance == null)
            yield break;

        CustomerManager.Instance.TrySleep();
    }
}
