/*
 * Flattens an object graph into labelled text lines by reflection, for debug output. DumpList
 * resets the shared depth counter and calls Enumerate. Enumerate either expands a collection,
 * prints the object's ToString, or walks its instance fields and properties. ProcessMember then
 * turns each value into a null marker, an element expansion, a single string, or a recursive
 * Enumerate whose entries are merged into the caller's dictionary. Keys carry the path joined with
 * " : ", so a nested field reads like "player : pos : x". The two attributes, and IDebugDumpMask
 * on the dumped object, decide which members show and how.
 */
using UnityEngine;

using System;
using System.CodeDom;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;

namespace DebugTools {

	/// <summary>
	/// Read by Enumerate with inherited lookup. IsEnumerable is tested first and expands the
	/// instance element by element, while ForceUseToString collapses it into one ToString entry.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class DumpClassAttribute : Attribute {
		public DumpClassAttribute() {
			IsEnumerable = false;
            ForceUseToString = false;
		}

		public bool IsEnumerable { get; set; }
		public bool ForceUseToString { get; set; }
	}

	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class DumpMemberAttribute : Attribute {
		/// <summary>
		/// The defaults keep a tagged member visible, so the bare attribute is enough to dump a
		/// private field; a null MemberName falls back to the real member name in ProcessMember.
		/// </summary>
		public DumpMemberAttribute() {
			IsVisible = true;
			MemberName = null;
			IsEnumerable = false;
            ForceUseToString = false;
            EscapeString = false;
		}

		public bool IsVisible { get; set; }
		public string MemberName { get; set; }
		public bool IsEnumerable { get; set; }
        public bool ForceUseToString { get; set; }
        public bool EscapeString { get; set; }
	}

	public class DebugDumper {

		/// <summary>
		/// Current nesting depth of Enumerate, raised on entry and lowered before return; DumpList
		/// sets it to zero, so the top object runs at depth 1.
		/// </summary>
		private static int RecursionCount = 0;

		private static DumpClassAttribute GetDebugDumpClassAttribute(Type cls) {
			foreach (var attr in cls.GetCustomAttributes(typeof(DumpClassAttribute), true)) {
				if (attr is DumpClassAttribute) {
					return (DumpClassAttribute)attr;
				}
			}
			return null;
		}

		private static DumpMemberAttribute GetDebugDumpAttribute(MemberInfo member) {
			foreach (var attr in member.GetCustomAttributes(typeof(DumpMemberAttribute), true)) {
				if (attr is DumpMemberAttribute) {
					return (DumpMemberAttribute)attr;
				}
			}
			return null;
		}

		private static Dictionary<string, string> Enumerate(object o, string baseName) {
			RecursionCount++;

			// Past five nested levels an attached debugger is paused, and the object is dumped as
			// one ToString line, so a back reference ends there.
			if (RecursionCount > 5) {
				System.Diagnostics.Debugger.Break();
			}

			Dictionary<string, string> members = new Dictionary<string, string>();

			DumpClassAttribute classAttr = GetDebugDumpClassAttribute(o.GetType());

			// Lists, Dictionaries and arrays expand even without an attribute; Dictionary elements
			// are KeyValuePair values, which print through ToString.
			if (CheckForcedEnumerable(o.GetType()) || (classAttr != null && classAttr.IsEnumerable)) {
				ProcessEnumerable(members, o, baseName);

			} else if ((classAttr != null && classAttr.ForceUseToString) || RecursionCount > 5) {
				members.Add(baseName, o.ToString());

			} else {
				int bindingFlags = (int)(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
	
				FieldInfo[] fi = o.GetType().GetFields((BindingFlags)bindingFlags);
				PropertyInfo[] pi = o.GetType().GetProperties((BindingFlags)bindingFlags);

				ProcessFields(o, baseName, members, fi);

				ProcessProperties(o, baseName, members, pi);
			}

			RecursionCount--;

			return members;
		}

		/// <summary>
		/// Matches on the full type name prefix, so a closed generic List or Dictionary counts
		/// whatever its type arguments.
		/// </summary>
		private static bool CheckForcedEnumerable(Type type) {
			if (type.FullName.StartsWith("System.Collections.Generic.List")) {
				return true;
			}
			if (type.FullName.StartsWith("System.Collections.Generic.Dictionary")) {
				return true;
			}
			if (type.IsArray) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Untagged properties show whatever their accessibility, unlike fields; the dumped object
		/// can hide any member by name when IDebugDumpMask.GetMask returns false.
		/// </summary>
		private static void ProcessProperties(object o, string baseName, Dictionary<string, string> members, PropertyInfo[] pi) {
			DumpMemberAttribute attr;
			IDebugDumpMask iddm = o as IDebugDumpMask;

			foreach (var pa in pi) {
				DumpMemberAttribute tempattr = GetDebugDumpAttribute(pa);

				if (tempattr == null) {
					tempattr = new DumpMemberAttribute();
					tempattr.MemberName = pa.Name;
					tempattr.IsVisible = true;
				}

				attr = tempattr;
 
				bool visible = iddm == null ? true : iddm.GetMask(pa.Name);

				if (attr.IsVisible && visible) {
					if ((pa.GetIndexParameters().Count()==0) || (attr != null && attr.IsEnumerable)) {

                        // Reflection wraps an exception thrown by a getter in
                        // TargetInvocationException; catching it drops only that property from the
                        // dump.
                        try {
                            ProcessMember(members, attr, pa.Name, pa.GetValue(o, null), baseName);
                        }catch(System.Reflection.TargetInvocationException)
                        {}
					}
				}
			}
		}

		private static void ProcessFields(object o, string baseName, Dictionary<string, string> members, FieldInfo[] fi) {
			DumpMemberAttribute attr;
			IDebugDumpMask iddm = o as IDebugDumpMask;

			foreach (var f in fi) {
				DumpMemberAttribute tempattr = GetDebugDumpAttribute(f);

				// Untagged fields show only when public, which keeps auto-property backing fields
				// and other private state out.
				if (tempattr == null) {
					tempattr = new DumpMemberAttribute();
					tempattr.MemberName = f.Name;
					tempattr.IsVisible = f.IsPublic;
				}

				attr = tempattr;

				bool visible = iddm == null ? true : iddm.GetMask(f.Name);

				if (attr.IsVisible && visible) {
                    try {
                        ProcessMember(members, attr, f.Name, f.GetValue(o), baseName);
                    } catch (System.Reflection.TargetInvocationException)
                    {}
				}
			}
		}

		private static void ConcatSubMembers(Dictionary<string, string> members, Dictionary<string, string> subMembers) {
			foreach (var pair in subMembers) {
				members.Add(pair.Key, pair.Value);
			}
		}

		/// <summary>
		/// Picks the output form from the value's runtime type, in this order: null gives
		/// "&lt;null&gt;"; arrays or IsEnumerable tags expand per element; value types, strings and
		/// ForceUseToString give one ToString line; other class instances recurse through
		/// Enumerate, whose own check catches non-array collections such as List.
		/// </summary>
		private static void ProcessMember(Dictionary<string, string> members, DumpMemberAttribute attribute, string memberName, object value, string baseName) {
			string name = string.Format("{0} : {1}", baseName, attribute.MemberName ?? memberName);
			if (value == null) {
				members.Add(name, "<null>");
			} else {
				Type memberType = value.GetType();

				if (memberType.IsArray || attribute.IsEnumerable) {
					ProcessEnumerable(members, value, name);
				} else if (memberType.IsValueType || memberType == typeof(string) || attribute.ForceUseToString) {
					members.Add(name,(attribute.EscapeString? EscapeString(value.ToString()) : value.ToString()));
				} else if (memberType.IsClass) {
					Dictionary<string, string> subMembers = Enumerate(value, name);
					ConcatSubMembers(members, subMembers);
                }else if(memberType.IsInterface) {
                    members.Add(name, memberType.ToString());
                }
			}
		}

		/// <summary>
		/// Each element becomes a member named by its zero-based position, such as "inv : items :
		/// [0]", with a fresh default attribute so elements follow the ordinary rules; null
		/// elements still take an index.
		/// </summary>
		private static void ProcessEnumerable(Dictionary<string, string> members, object value, string name) {
			IEnumerable enumerable = value as IEnumerable;

			Type memberType = value.GetType();

			int index = 0;
			foreach (var itm in enumerable.Cast<object>()) {
				string memberName = string.Format("[{0}]", index);
				DumpMemberAttribute attribute = new DumpMemberAttribute();
				attribute.IsVisible = true;
				attribute.MemberName = memberName;
				ProcessMember(members, attribute, memberName, itm, name);
				index++;
			}
		}

		public static List<string> DumpList(object o, string baseName) {
			RecursionCount = 0;
			Dictionary<string, string> members = Enumerate(o, baseName);
			// Keys "p : a" and "p : bb" give maxLength 6, so each key is padded to 7 characters
			// before " = "; DefaultIfEmpty keeps Max at 0 when there are no entries.
			int maxLength = members.Keys.Select(x => x.Length).DefaultIfEmpty().Max();
			return members.Select(x => string.Format("{0} = {1}", x.Key.PadRight(maxLength + 1), x.Value)).ToList();
		}

		/// <summary>
		/// Appends a newline after every line, the last included; no entries gives an empty string.
		/// </summary>
		public static string Dump(object o, string baseName) {
			List<string> dumpList = DumpList(o, baseName);
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < dumpList.Count; i++) {
				sb.Append(dumpList[i] + "\n");
			}

			return sb.ToString();
		}

        /// <summary>
        /// Each character found in specialCharacters becomes a backslash plus the letter at the
        /// same index in specialCharactersRep, so a backslash is doubled; any other control
        /// character becomes \x with four hex digits, so code 27 gives \x001b.
        /// </summary>
        public static string EscapeString(string input) {

            StringBuilder literal = new StringBuilder();

            string specialCharacters =
                (char)0x0d + "" +
                (char)0x0a + "" +
                (char)0x09 + "" +
                (char)0x00 + "" +
                (char)0x5c;

            string specialCharactersRep = "rnt0\\";
            int j;

            foreach (char c in input) {
                j = specialCharacters.IndexOf(c);
                if (j >= 0) {
                    literal.Append("\\" + specialCharactersRep[j]);
                    continue;
                }

                if (Char.IsControl(c)) {
                    literal.AppendFormat(@"\x{0:x4}", (int)c);
                } else {
                    literal.Append(c);
                }
            }

            return literal.ToString();
        }
	}
}
