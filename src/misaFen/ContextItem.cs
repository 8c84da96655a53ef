/*
 * Groups one content entry's column data, text, url, type, nullable value and time; as a struct,
 * it is copied on assignment.
 */
using System;

namespace misaFen
{
	internal struct ContextItem
	{
		public ContentColumnObjects columnobjects;
		public string columnname;
		public decimal columntotal;
		public string text;
		public string url;
		public ContentType type;
		public decimal? value;
		public DateTime time;
	}
}
