// Stand-in for Unity (stubs/): Renderer/SpriteRenderer (values only), SortingLayer, Gizmos, Animator (triggers only).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled = true;
        public int sortingLayerID;
        public int sortingOrder;
        public Material sharedMaterial;

        public Material material { get => sharedMaterial; set => sharedMaterial = value; }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public struct SortingLayer
    {
        /// <summary>The stand-in knows only the default layer (id 0, value 0); an id is its own value.</summary>
        public static int GetLayerValueFromID(int id) => id;
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    public struct AnimatorStateInfo
    {
        public float normalizedTime => 0f;
        public bool IsName(string name) => false;
    }

    /// <summary>Keeps the triggers set on it; it plays no states.</summary>
    public class Animator : Behaviour
    {
        internal readonly HashSet<string> triggers = new HashSet<string>();

        public void SetTrigger(string name) => triggers.Add(name);
        public void ResetTrigger(string name) => triggers.Remove(name);
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => default;
        public bool IsInTransition(int layerIndex) => false;
    }
}
