namespace BRIRIREX.Mobile.Standard
{
    /// <summary>
    /// Handler signature for tap events carrying SelectionTapItemEventArgs.
    /// </summary>
    public delegate void SelectedItemEventHandler(object sender, SelectionTapItemEventArgs args);
}
