/*
 * DialogueFrame subtype with no additions; the runtime shows it like any DialogueFrame.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Reject Frame", menuName = "Dialogs/Reject Frame")]
public class RejectFrame : DialogueFrame { }
