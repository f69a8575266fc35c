/// <summary>
/// Where acquisition notifications stack on a side of the screen.
/// </summary>
public enum AcquisitionNotificationStackEdge
{
    /// <summary>
    /// Unity stores enum fields as integers; append new edges, don't reorder.
    /// </summary>
    Top,
    Bottom
}
