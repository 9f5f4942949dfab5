/*
 * Turns an arbitrary object graph into a JSON string by hand, using reflection for plain objects.
 * Serialize chooses dictionary, sequence or single-value handling for the root. From there
 * SerializeSomething dispatches each value by runtime type, and SerializeObject,
 * SerializeEnumerable and SerializeDictionary recurse back into it, all appending to one shared
 * StringBuilder. Each nested object, array or dictionary spends one unit of a recursion budget,
 * and once that budget reaches zero a marker string is written instead. The Indent option only
 * adds newlines and spaces; without it the output is compact.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Reflection;
using System.Linq;
using System.Text.RegularExpressions;
using System.Globalization;
namespace Xamarin.InsightsCore
{
	internal static class TinyJson
	{
		#region Public methods

		/// <summary>
		/// Written as a quoted string in place of any object, array or dictionary reached once the
		/// recursion budget is spent.
		/// </summary>
		internal const string MaxRecursionLevelReached = "X-Xamarin-MaxRecursionLevelReached";

		/// <summary>
		/// Bit flags: Indent turns on newlines and leading spaces, and None gives compact output.
		/// </summary>
		[Flags]
		internal enum JsonOptions : int
		{
			None = 0,
			Indent = 1
		}

		/// <summary>
		/// Maps a pattern tested against an object's full type name to a pattern tested against its
		/// member names, and members whose names match the second pattern are left out. The one
		/// entry matches types whose names start with Java. or java. and skips every member except
		/// those whose names begin with StackTrace, stackTrace, InnerException or Message.
		/// </summary>
		private static readonly IDictionary<Regex, Regex> IgnorableClassKeysRegexes;

		static TinyJson ()
		{
			IgnorableClassKeysRegexes = new Dictionary<Regex, Regex> {
				{ new Regex ("^[J|j]ava\\..*"), new Regex("^(?!([S|s]tackTrace)|(InnerException)|Message).*") }
			};
		}

		/// <summary>
		/// A maxRecursion of 0 means the default of 32 levels, and a null root gives an empty
		/// string. The IDictionary test comes before IEnumerable because every IDictionary is also
		/// enumerable and would otherwise be written as an array of entries.
		/// </summary>
		public static string Serialize (object obj, uint maxRecursion = 0, JsonOptions options = JsonOptions.None)
		{
			uint maxRecursionLevel = (maxRecursion == 0)?32:maxRecursion;
			StringBuilder builder = new StringBuilder (1000000);
			if (obj == null) {
				return "";
			}
			if (obj is IDictionary) {
				SerializeDictionary (ref builder, obj as IDictionary, maxRecursionLevel, 0, options);
			} else if (obj is IEnumerable) {
				SerializeEnumerable (ref builder, obj as IEnumerable, maxRecursionLevel, 0, options);
			} else {
				SerializeSomething (ref builder, obj, maxRecursionLevel, 0, options);
			}
			return builder.ToString ();
		}
		#endregion

		#region Stylize
		private static string Stylize (string str, int indent, JsonOptions options, string preStyle = "", string postStyle = "")
		{
			if ((options & JsonOptions.Indent) == 0) {
				return str;
			}
			return preStyle + new String(' ', indent * 4) + str + postStyle;
		}
		/// <summary>
		/// Appends nothing without the Indent flag; otherwise it appends preStyle and then two
		/// spaces per indent level, so indent 3 gives six spaces.
		/// </summary>
		private static void preStylize (ref StringBuilder builder, int indent, JsonOptions options, string preStyle = "")
		{
			if ((options & JsonOptions.Indent) == 0) {
				return;
			}
			builder.Append(preStyle);
			builder.Append(new String(' ', indent * 2));
		}
		private static void postStylize (ref StringBuilder builder, JsonOptions options, string postStyle = "")
		{
			if ((options & JsonOptions.Indent) == 0) {
				return;
			}
			builder.Append(postStyle);
		}
		private static string BuildKeyValue (ref StringBuilder builder, string key, string value)
		{
			return ("\"" + key + "\": " + value);
		}
		#endregion

		#region Serialization
		/// <summary>
		/// Tests the runtime type in a fixed order, and the order matters: string and byte[] are
		/// also IEnumerable and must be caught before the collection branches, and IDictionary must
		/// come before IEnumerable. Only the object, array and dictionary paths check the recursion
		/// budget, so scalars are still written at level 0.
		/// </summary>
		private static void SerializeSomething (ref StringBuilder builder, object value, uint recursionLevel = UInt32.MaxValue, int indent = 0, JsonOptions options = JsonOptions.None)
		{
			if (value == null) {
				builder.Append ("null");
			} else if (value is String) {
				SerializeString (ref builder, value as String);
			} else if (value is Type) {
				builder.Append ("\"" + (value as Type).Name + "\"");
			} else if (value is Assembly) {
				builder.Append ("\"" + (value as Assembly).FullName + "\"");
			} else if (value is Module) {
				builder.Append ("\"" + (value as Module).Name + "\"");
			} else if (value is MethodBase) {
				builder.Append ("\"" + (value as MethodBase).Name + "\"");
			} else if (value is DateTime) {
				// Uses DateTime's default ToString, so the text follows the current culture rather
				// than a fixed format.
				builder.Append ("\"" + value + "\"");
			} else if (value is Byte[]) {
				// A byte[] is written as one Base64 string instead of an array of numbers.
				builder.Append ("\"" + Convert.ToBase64String (value as Byte[]) + "\"");
			} else if (value is Enum) {
				// Enums are written by name inside quotes, and a flags value with several bits set
				// comes out as names joined by commas.
				builder.Append ("\"");
				SerializeEnum (ref builder, value as Enum);
				builder.Append ("\"");
			} else if (value is Exception) {
				// Exceptions go through reflection, so their readable public properties appear as
				// JSON members.
				SerializeObject (ref builder, value, recursionLevel, indent, options);
			} else if (value is Char) {
				SerializeString (ref builder, (Char) value);
			} else if (value is Boolean) {
				SerializeBool (ref builder, (Boolean) value);
			} else if (value is Int32) {
				SerializeNumber (ref builder, (Int32) value);
			} else if (value is UInt32) {
				SerializeNumber (ref builder, (UInt32) value);
			} else if (value is Int64) {
				SerializeNumber (ref builder, (Int64) value);
			} else if (value is UInt64) {
				SerializeNumber (ref builder, (UInt64) value);
			} else if (value is Single) {
				SerializeNumber (ref builder, (Single) value);
			} else if (value is Double) {
				SerializeNumber (ref builder, (Double) value);
			} else if (value is Decimal || value is Byte || value is SByte || value is Int16 || value is UInt16) {
				// The remaining numeric types share one invariant-culture path through
				// IFormattable, so a decimal 1.5 is written as 1.5 whatever the locale.
				builder.Append ((value as IFormattable).ToString ("G", CultureInfo.InvariantCulture));
			} else if (value is IDictionary) {
				SerializeDictionary (ref builder, value as IDictionary, recursionLevel, indent, options);
			} else if (value is IEnumerable) {
				SerializeEnumerable (ref builder, value as IEnumerable, recursionLevel, indent, options);
			} else {
				SerializeObject (ref builder, value, recursionLevel, indent, options);
			}

			
		}

		/// <summary>
		/// Keeps public instance properties that can be read, lack JsonIgnore and do not start with
		/// an underscore. When Device.DisabledCollectionTypes is not None, a property is kept only
		/// if it carries a JsonFieldType whose IgnoredType shares no bit with the disabled set, so
		/// properties without that attribute are dropped.
		/// </summary>
		private static IEnumerable<PropertyInfo> GetProperties (object obj)
		{
			Type objectType = obj.GetType();
			PropertyInfo[] properties = objectType.GetProperties (BindingFlags.Instance | BindingFlags.Public);
			IEnumerable<PropertyInfo> serializableProperties = properties
				.Where (property => property.CanRead)
				.Where (property => !property.GetCustomAttributes (true).OfType<Xamarin.InsightsCore.Attributes.JsonIgnore> ().Any ())
				.Where (property => !property.Name.StartsWith ("_"));
			if (Device.DisabledCollectionTypes == Insights.CollectionTypes.None) {
				return serializableProperties;
			}
			List<PropertyInfo> allowedProperties = new List<PropertyInfo> ();
			foreach (PropertyInfo property in serializableProperties) {
				IEnumerable<Xamarin.InsightsCore.Attributes.JsonFieldType> attributes = property.GetCustomAttributes (true).OfType<Xamarin.InsightsCore.Attributes.JsonFieldType> ();
				foreach (Xamarin.InsightsCore.Attributes.JsonFieldType attribute in attributes) {
					if ((attribute.IgnoredType & Device.DisabledCollectionTypes) == 0) {
						allowedProperties.Add (property);
					}
				}
			}
			return allowedProperties;
		}

		/// <summary>
		/// Applies the same filters as GetProperties to public instance fields, including the
		/// JsonFieldType rule when collection types are disabled.
		/// </summary>
		private static IEnumerable<FieldInfo> GetFields (object obj)
		{
			Type objectType = obj.GetType();	
			FieldInfo[] fields = objectType.GetFields (BindingFlags.Instance | BindingFlags.Public);
			IEnumerable<FieldInfo> serializableFields = fields
				.Where (field => field.IsPublic)
				.Where (field => !field.GetCustomAttributes (true).OfType<Xamarin.InsightsCore.Attributes.JsonIgnore> ().Any ())
				.Where (field => !field.Name.StartsWith ("_"));
			if (Device.DisabledCollectionTypes == Insights.CollectionTypes.None) {
				return serializableFields;
			}
			List<FieldInfo> allowedFields = new List<FieldInfo> ();
			foreach (FieldInfo field in serializableFields) {
				IEnumerable<Xamarin.InsightsCore.Attributes.JsonFieldType> attributes = field.GetCustomAttributes (true).OfType<Xamarin.InsightsCore.Attributes.JsonFieldType> ();
				foreach (Xamarin.InsightsCore.Attributes.JsonFieldType attribute in attributes) {
					if ((attribute.IgnoredType & Device.DisabledCollectionTypes) == 0) {
						allowedFields.Add (field);
					}
				}
			}
			return allowedFields;
		}

		/// <summary>
		/// Writes the filtered properties and then the filtered fields as members. It always ends
		/// with a getType member holding the full type name, so the result is never an empty
		/// object.
		/// </summary>
		private static void SerializeObject (ref StringBuilder builder, object obj, uint recursionLevel = UInt32.MaxValue, int indent = 0, JsonOptions options = JsonOptions.None)
		{
			if (obj == null) {
				builder.Append("null");
				return;
			}
			// With the default budget of 32, the root object gets level 32, and the 33rd nested
			// object is the first to be replaced by the marker.
			if (recursionLevel < 1) {
				SerializeString (ref builder, MaxRecursionLevelReached);
				return;
			}
			preStylize (ref builder, 0, options);
			builder.Append ("{");
			postStylize (ref builder, options, "\n");
			Boolean firstOccurence = true;

			// Takes the member-name filter from the first entry whose pattern matches the full
			// type name; null means no member is skipped by name.
			Regex ignoredKeysRegex = null;
			foreach (KeyValuePair<Regex, Regex> ignorableClassKeysRegex in IgnorableClassKeysRegexes) {
				if (ignorableClassKeysRegex.Key.Match (obj.GetType().FullName).Success) {
					ignoredKeysRegex = ignorableClassKeysRegex.Value;
					break;
				}
			}
			foreach (PropertyInfo property in GetProperties(obj)) {
				if (ignoredKeysRegex != null) {
					if (ignoredKeysRegex.Match (property.Name).Success) {
						continue;
					}
				}
				// Saves the length so that a member whose getter or nested serialization throws is
				// erased entirely, separator included. firstOccurence stays unchanged in that
				// case, so the next member still gets the right comma.
				int length = builder.Length;
				try {
					if (!firstOccurence) {
						builder.Append ((options & JsonOptions.Indent) != 0 ? ",\n" : ",");
					}
					string key = property.Name;
					object value = property.GetValue (obj, null);
					preStylize (ref builder, indent + 1, options);
					builder.Append ("\"" + key + "\": ");
					SerializeSomething (ref builder, value, recursionLevel - 1, indent + 1, options);
					postStylize (ref builder, options);
					firstOccurence = false;
				} catch {
					builder.Length = length;
					continue;
				}
			}
			// Fields share the firstOccurence flag with properties, so the comma logic spans both
			// lists.
			foreach (FieldInfo field in GetFields(obj)) {
				if (ignoredKeysRegex != null) {
					if (ignoredKeysRegex.Match (field.Name).Success) {
						continue;
					}
				}
				int length = builder.Length;
				try {
					if (!firstOccurence) {
						builder.Append ((options & JsonOptions.Indent) != 0 ? ",\n" : ",");
					}
					string key = field.Name;
					object value = field.GetValue (obj);
					preStylize (ref builder, indent + 1, options);
					builder.Append ("\"" + key + "\": ");
					SerializeSomething (ref builder, value, recursionLevel - 1, indent + 1, options);
					postStylize (ref builder, options);
					firstOccurence = false;
				} catch {
					builder.Length = length;
					continue;
				}
			}
			// A separator is needed only if some member was written, since getType always comes
			// last.
			if (!firstOccurence) {
				builder.Append ((options & JsonOptions.Indent) != 0 ? ",\n" : ",");
			}
			preStylize (ref builder, indent + 1, options);
			builder.Append ("\"getType\": ");
			SerializeSomething (ref builder, obj.GetType().FullName, UInt32.MaxValue, 0, JsonOptions.None);
			postStylize (ref builder, options);

			preStylize (ref builder, indent, options, "\n");
			builder.Append ("}");
			postStylize (ref builder, options);
		}

		/// <summary>
		/// Writes a dictionary key without its quotes. Strings are written as they are, numeric and
		/// char keys through ToString, and any other key as its ToString text, a dash and its hash
		/// code; an object printing as Foo with hash code 42 becomes Foo-42.
		/// </summary>
		public static void EscapeKey (ref StringBuilder builder, Object key)
		{
			if (key is String) {
				builder.Append (key as String);
				return;
			}
			if (key is Int32 
			    || key is Int64
			    || key is Single
			    || key is Double
			    || key is Byte
			    || key is SByte
			    || key is Char
			    || key is Decimal
			    || key is UInt32
			    || key is UInt64
			    || key is Int16
			    || key is UInt16) {
				builder.Append (key.ToString());
				return;
			}
			// Sometimes we will get things that are not Json Serializable, we append it with a hashcode
			builder.Append (key + "-" + key.GetHashCode ());
		}
		/// <summary>
		/// Backslash-escapes the quote, the backslash, newline, carriage return, backspace, form
		/// feed and tab. Every other character, including other control characters, is copied
		/// unchanged.
		/// </summary>
		public static void Escape (ref StringBuilder builder, string str)
		{
			for (var i = 0; i < str.Length; i++) {
				var c = str[i];
				switch (c)
				{
				case '\n':
					builder.Append("\\n");
					break;
				case '\r':
					builder.Append("\\r");
					break;
				case '\"':
					builder.Append("\\\"");
					break;
				case '\b':
					builder.Append("\\b");
					break;
				case '\f':
					builder.Append("\\f");
					break;
				case '\t':
					builder.Append("\\t");
					break;
				case '\\':
					builder.Append("\\\\");
					break;
				default:
					builder.Append (c);
					break;
				}
			}
			return;
		}
		/// <summary>
		/// Reverses Escape in one pass. A backslash consumes the next character too: the seven
		/// known escapes become their characters, \s yields nothing, and any other pair is dropped.
		/// For example, the four characters a, backslash, t, b give a, a tab, then b.
		/// </summary>
		public static string Unescape (String str)
		{
			StringBuilder sb = new StringBuilder (str.Length);
			for (int i = 0; i < str.Length; i++) {
				// Last character, cannot be an escape character not have an escape complete
				// if we find one
				if (i == str.Length - 1) {
					sb.Append (str [i]);
					break;
				}
					
				// Get the current and the next character
				char c = str [i];
				char n = str [i + 1];
				// We found an escape character
				if (c == '\\') {
					i++;
					switch (n) {
					case '\\':
						sb.Append ("\\");
						break;
					case '"':
						sb.Append ("\"");
						break;
					case 'b':
						sb.Append ("\b");
						break;
					case 'n':
						sb.Append ("\n");
						break;
					case 'r':
						sb.Append("\r");
						break;
					case 'f':
						sb.Append("\f");
						break;
					case 't':
						sb.Append ("\t");
						break;
					case 's':
						break;
					}
				} else {
					sb.Append (c);
				}
			}
			return sb.ToString ();
		}
		private static void SerializeString (ref StringBuilder builder, char str)
		{
			builder.Append ("\"");
			Escape (ref builder, str.ToString ());
			builder.Append ("\"");
		}
		private static void SerializeString (ref StringBuilder builder, String str)
		{
			builder.Append ("\"");
			Escape (ref builder, str);
			builder.Append ("\"");

		}

		private static void SerializeNumber (ref StringBuilder builder, float number)
		{
			builder.Append(number.ToString ("G", CultureInfo.InvariantCulture));
		}
		private static void SerializeNumber (ref StringBuilder builder, double number)
		{
			builder.Append(number.ToString ("G", CultureInfo.InvariantCulture));
		}
		private static void SerializeNumber (ref StringBuilder builder, Int32 number)
		{
			builder.Append(number.ToString ("G", CultureInfo.InvariantCulture));
		}
		private static void SerializeNumber (ref StringBuilder builder, UInt32 number)
		{
			builder.Append(number.ToString ("G", CultureInfo.InvariantCulture));
		}
		private static void SerializeNumber (ref StringBuilder builder, Int64 number)
		{
			builder.Append(number.ToString ("G", CultureInfo.InvariantCulture));
		}
		private static void SerializeNumber (ref StringBuilder builder, UInt64 number)
		{
			builder.Append(number.ToString ("G", CultureInfo.InvariantCulture));
		}

		private static void SerializeBool (ref StringBuilder builder, bool value)
		{
			builder.Append (value ? "true":"false");
		}
		private static void SerializeEnum (ref StringBuilder builder, Enum value)
		{
			builder.Append (value.ToString ());
		}
		/// <summary>
		/// Writes any sequence as a JSON array, and each element goes through SerializeSomething
		/// one level deeper.
		/// </summary>
		private static void SerializeEnumerable (ref StringBuilder builder, IEnumerable enumerator, uint recursionLevel = UInt32.MaxValue, int indent = 0, JsonOptions options = JsonOptions.None)
		{
			if (recursionLevel < 1) {
				SerializeString (ref builder, MaxRecursionLevelReached);
				return;
			}
			preStylize (ref builder, 0, options);
			builder.Append ("[");
			postStylize (ref builder, options, "\n");
			Boolean firstOccurence = true;
			int count = 0;
			foreach (Object obj in enumerator) {
				// The check runs before an element is written and count rises afterwards, so the
				// elements at counts 0 through 1024 are written: a sequence of 2000 items yields
				// 1025 entries.
				if (count > 1024) {
					// Arrays that contain more than 1024 elements are truncated
					break;
				}
				if (!firstOccurence) {
					builder.Append ((options & JsonOptions.Indent) != 0 ? ",\n" : ",");
				}
				preStylize (ref builder, indent + 1, options);
				SerializeSomething (ref builder, obj, recursionLevel - 1, indent + 1, options);
				postStylize (ref builder, options);
				firstOccurence = false;
				count++;
			}
			preStylize (ref builder, indent, options, "\n");
			builder.Append ("]");
			postStylize (ref builder, options);
		}
		/// <summary>
		/// Keys are quoted through EscapeKey and values recurse one level deeper. Entries with a
		/// null key are skipped without affecting the comma logic.
		/// </summary>
		private static void SerializeDictionary (ref StringBuilder builder, IDictionary dictionary, uint recursionLevel = UInt32.MaxValue, int indent = 0, JsonOptions options = JsonOptions.None)
		{
			if (recursionLevel < 1) {
				SerializeString (ref builder, MaxRecursionLevelReached);
				return;
			}
			preStylize (ref builder, 0, options);
			builder.Append ("{");
			postStylize (ref builder, options, "\n");
			Boolean firstOccurence = true;

			foreach (DictionaryEntry pair in dictionary) {
				if (pair.Key == null) {
					continue;
				}
				if (!firstOccurence) {
					builder.Append ((options & JsonOptions.Indent) != 0 ? ",\n" : ",");
				}
				preStylize (ref builder, indent + 1, options);
				builder.Append ("\"");
				EscapeKey(ref builder, pair.Key);
				builder.Append ("\": ");
				SerializeSomething (ref builder, pair.Value, recursionLevel - 1, indent + 1, options);
				postStylize (ref builder, options);
				firstOccurence = false;
			}
			preStylize (ref builder, indent, options, "\n");
			builder.Append ("}");
			postStylize (ref builder, options);
		}
		#endregion
	}
}
