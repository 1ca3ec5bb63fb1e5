/*
 * Small helpers for text and related-entity lists: folding typographic punctuation to ASCII,
 * ordinal case-insensitive ordering, and swapping a RelationEntity's Contacts and Matters for
 * their full versions, marking any that cannot be loaded as read-only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelneNia.DataAccessLayer;
using Newtonsoft.Json;

namespace VelneNia.Utilities
{
	internal class StringUtils
	{
		#region Public static method

		public class CaseInsensitiveComparer : IComparer<string>
		{
			public int Compare(string x, string y)
			{
				return string.Compare(x, y, StringComparison.OrdinalIgnoreCase);
			}
		}

		/// <summary>
		/// Dashes widen, so the output can be longer than the input: an em dash becomes three
		/// hyphens and an ellipsis three dots. A null text throws.
		/// </summary>
		public static String decodeBadUnicode(String text)
		{
			return text.Replace ("–", "--").Replace ("—", "---").Replace ("―", "---").Replace ('‗', '_').Replace ('‘', '\'').Replace ('’', '\'').Replace ('‚', ',').Replace ('‛', '\'').Replace ('“', '"').Replace ('”', '"').Replace ('„', '"').Replace ("…", "...").Replace ('′', '\'').Replace ('″', '"');
		}

		public static void PreFillInformation<T>(List<T> items) where T : RelationEntity
		{
			foreach (var item in items) {
				RelationEntity re = item;

				// Both lists are rebuilt rather than edited in place; a null Contacts or Matters
				// throws.
				re.Contacts = re.Contacts.Select (contact => Contact.GetFullContact (contact) ?? setReadOnly<Contact>(contact)).ToList ();
				re.Matters = re.Matters.Select (matter => Matter.GetFullMatter (matter) ?? setReadOnly<Matter>(matter)).ToList ();
			}
		}

		public static void PreFillInformation<T>(T entry) where T : RelationEntity
		{
			entry.Contacts = entry.Contacts.Select (item => Contact.GetFullContact (item) ?? setReadOnly<Contact>(item)).ToList ();
			entry.Matters = entry.Matters.Select (item => Matter.GetFullMatter (item) ?? setReadOnly<Matter>(item)).ToList ();
		}

		/// <summary>
		/// Changes and returns the same instance; an existing non-empty DisplayName is kept.
		/// </summary>
		public static T setReadOnly<T>(T item) where T : BaseEntity
		{
			item.IsReadOnly = true;
			if (string.IsNullOrEmpty (item.DisplayName)) {
				item.DisplayName = "Restricted";
			}
			return item;
		}
		#endregion

	}
}
