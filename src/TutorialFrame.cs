/*
 * Asset naming a tutorial controller and a step index, with a show-even-if-completed flag and the
 * frame to continue with. The runtime passes it to TutorialFrameRunner.Apply and then moves on to
 * that frame.
 */
using UnityEngine;

/// <summary>
/// Форма диалога: показать туториал с выбранным шагом.
/// </summary>
[CreateAssetMenu(fileName = "New Tutorial Frame", menuName = "Dialogs/Tutorial Frame")]
public class TutorialFrame : Frame
{
    [SerializeField]
    private TutorialController tutorialController;

    [SerializeField]
    private int stepIndex;

    [SerializeField]
    private bool forceShowEvenIfCompleted;

    [SerializeField]
    private Frame nextFrameAfterTutorial;

    public TutorialController TutorialController => tutorialController;

    public int StepIndex => stepIndex;

    public bool ForceShowEvenIfCompleted => forceShowEvenIfCompleted;

    public Frame NextFrameAfterTutorial => nextFrameAfterTutorial;
}
