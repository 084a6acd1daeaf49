/*
 * Plain data holder for an access token and its expiry, a revision number and a list of file
 * entries.
 */
using System;
using System.Collections.Generic;

namespace EvvoMex.Shared
{
    public class Settings
    {
        string token;
        DateTime tokenExpiration;
		int revision = 0;

		public string Token { get => token; set => token = value; }
        public DateTime TokenExpiration { get => tokenExpiration; set => tokenExpiration = value; }
		public int Revision { get => revision; set => revision = value; }

		public List<FileEntry> Entries { get; set; } = new List<FileEntry>();
	}
}
