/*
 * Shows a configured tutorial step when Trigger is called, using the assigned controller or one
 * found in the scene.
 */
using UnityEngine;

/// <summary>
/// Запуск шага обучения по событию (опционально).
/// </summary>
public class TutorialStepTrigger : MonoBehaviour
{
    [SerializeField] private TutorialController controller;
    [SerializeField] private int stepIndex;

    public void Trigger()
    {
        // The found controller is stored, so the scene search repeats only until one exists.
        if (controller == null)
            controller = Object.FindFirstObjectByType<TutorialController>();

        if (controller == null)
        {
            Debug.LogWarning("TutorialStepTrigger: нет TutorialController.", this);
            return;
        }

        controller.TryShowStep(stepIndex);
    }
}
