using UnityEngine;

/// <summary>
/// Asks for one resource type, matched by asset reference.
/// </summary>
[CreateAssetMenu(fileName = "New Resource Requirement", menuName = "Dialogs/Resource Requirement")]
public class ResourceRequirement : ScriptableObject
{
    [Tooltip("Нужный ресурс.")]
    [SerializeField]
    private Resource resource;

    /// <summary>
    /// A requirement with no resource assigned accepts nothing.
    /// </summary>
    public bool IsSatisfiedBy(Resource candidate)
    {
        return candidate != null && resource != null && candidate == resource;
    }
}
