/*
 * Shows the tutorial step a TutorialFrame names, using the frame's controller or the first one
 * found in the scene, and returns false when there is neither.
 */
using UnityEngine;

/// <summary>
/// Запуск фрейма из внешних вызовов.
/// </summary>
public static class TutorialFrameRunner
{
    /// <summary>
    /// Показывает шаг обучения из фрейма.
    /// </summary>
    public static bool Apply(TutorialFrame frame)
    {
        if (frame == null)
            return false;

        TutorialController controller = frame.TutorialController;
        if (controller == null)
            controller = Object.FindFirstObjectByType<TutorialController>();

        if (controller == null)
        {
            Debug.LogWarning("TutorialFrame: TutorialController не найден в сцене.", frame);
            return false;
        }

        // Forced frames restart the tutorial at that step even if it is done and always report
        // true.
        if (frame.ForceShowEvenIfCompleted)
        {
            controller.StartTutorial(frame.StepIndex);
            return true;
        }

        return controller.TryShowStep(frame.StepIndex);
    }
}
