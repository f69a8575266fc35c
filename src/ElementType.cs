using UnityEngine;

/// <summary>
/// Тип элемента заклинания (стихия/природная энергия для системы заточек).
/// </summary>
[System.Serializable]
public enum ElementType
{
    /// <summary>Огонь 🔥</summary>
    Fire,
    /// <summary>Вода 💧</summary>
    Water,
    /// <summary>Свет ☀️</summary>
    Light,
    /// <summary>Воздух 💨</summary>
    Air,
    /// <summary>Земля 🌋</summary>
    Earth,
    /// <summary>Природа 🍀</summary>
    Nature,
    /// <summary>Нейтральный ⚪</summary>
    Neutral
}
