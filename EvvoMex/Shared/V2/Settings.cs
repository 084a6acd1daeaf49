using System;
using System.Collections.Generic;
using System.Linq;
using EvvoMex.Shared.V2;

namespace EvvoMex.Shared.V2
{
    public class Settings
    {
        public SyncModels Entry { get; set; }
        public int Revision { get; set; }

        /// <summary>
        /// The user's language order; earlier entries rank first, and each MetaLanguageID appears
        /// only once.
        /// </summary>
        public List<MetaLanguage> MyLanguagesOrden { get; set; } = new List<MetaLanguage>();

        public void AddEntryProperties()
        {
            RefreshMyLanguages();
            if (Entry != null)
                Entry.AddMyProperties();
        }

        public void RefreshMyLanguages()
        {
            if (Entry != null)
            {
                // New languages are added at the end, so the order the user already chose is kept.
                foreach (var l in Entry.Languages)
                {
                    if (!MyLanguagesOrden.Any(o => o.MetaLanguageID == l.MetaLanguageID))
                    {
                        MyLanguagesOrden.Add(l);
                    }
                }
            }
        }

        /// <summary>
        /// Languages dropped from the new entry stay in MyLanguagesOrden.
        /// </summary>
        public void RefreshByNewEntry(SyncModels newEntry)
        {
            Entry = newEntry;
            RefreshMyLanguages();
        }

        /// <summary>
        /// Return False if the new item is out of bounds..
        /// </summary>
        /// <returns><c>false</c>, if move was OnLanguageMoveed, <c>true</c> otherwise.</returns>
        /// <param name="language">Language.</param>
        /// <param name="up">If set to <c>true</c> up.</param>
        public bool OnLanguageMove(MetaLanguage language, bool up)
        {
            // Get the new index
            int indexPosition = MyLanguagesOrden.IndexOf(language);

            // A language not in the list has index -1, so moving it down gives 0 and it gets
            // inserted at the top.
            indexPosition = indexPosition + (up ? -1 : 1);

            // Moves past either end are rejected and the list stays unchanged.
            if (indexPosition >= 0 && indexPosition < MyLanguagesOrden.Count)
            {
                MyLanguagesOrden.Remove(language);
                MyLanguagesOrden.Insert(indexPosition, language);
                return true;
            }
            return false;
        }

        public void OnLanguageMoveTop(MetaLanguage language)
        {
            MyLanguagesOrden.Remove(language);
            MyLanguagesOrden.Insert(0, language);
        }

        /// <summary>
        /// Get the language index in MyLanguagesOrden
        /// </summary>
        /// <returns>The lang index.</returns>
        /// <param name="MetaLanguageID">Meta language I.</param>
        public int GetLangIndex(int MetaLanguageID)
        {
            // Returns -1 when the language is not in the user's order.
            return MyLanguagesOrden.FindIndex((l) => (l.MetaLanguageID == MetaLanguageID));
        }
    }
}
