/*
 * Empty base asset type that dialogue frames derive from and that the runtime dispatches on.
 */
using UnityEngine;

public class Frame : ScriptableObject { }
