public interface IDialogueFlow
{
    /// <summary>
    /// The button defaults to null, so frames can advance without a click.
    /// </summary>
    void NextFrame(Frame frame, DialogueButton button = null);

    // ----- Scroll sell hook -----
    // Allows frame-response buttons to ask the world for the "current selected scroll"
    // at the moment of the click.

    bool CanSell { get; set; }

    /// <summary>
    /// Read when a button is clicked, so it gives the last registered scroll.
    /// </summary>
    WorldScroll2D CurrentSellScroll { get; }
    void RegisterSellScroll(WorldScroll2D scroll);

    // ----- Resource sell hook -----
    // Аналогично свитку, даёт кнопкам доступ к выбранному игроком ресурсу.
    WorldResource2D CurrentSellResource { get; }
    void RegisterSellResource(WorldResource2D resource);
}
