/*
 * Exposes the saved language order as an observable collection for binding, copied once from the
 * shared settings at construction.
 */
using System.Collections.Generic;
using EvvoMex.Shared;
using MvvmHelpers;
using Xamarin.Forms;
namespace BRIRIREX.Mobile.Standard
{
    public class SettingsViewModel
    {
        List<MetaLanguage> lstLanguages;
        public int Index => 1;

        public ObservableRangeCollection<MetaLanguage> LstLanguages { get; set; } = new ObservableRangeCollection<MetaLanguage>();

        public SettingsViewModel()
        {
            lstLanguages = new List<MetaLanguage>(V2.SyncManagerFactory.Current.Settings.MyLanguagesOrden);
            // The collection is a copy, so later settings changes don't show until a new view
            // model is built.
            LstLanguages.ReplaceRange(V2.SyncManagerFactory.Current.Settings.MyLanguagesOrden);
        }
    }
}
