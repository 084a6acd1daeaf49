namespace BRIRIREX.Mobile.Standard
{
    /// <summary>
    /// Handler signature for tap-selection events.
    /// </summary>
    public delegate void SelectedItemEventHandLer(object sender, SelectionTapItemEventArgs args);
}
