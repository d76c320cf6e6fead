using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace Selmelio.Core
{
	/// <summary>
	/// Compares values by their text: a string is used as is and anything else through ToString, so
	/// 1 and "1" are equal and hash alike.
	/// </summary>
	public class DICTComparer : EqualityComparer<object>
	{
		public override int GetHashCode(dynamic value)
		{
			return (isString(value) ? value : value.ToString()).GetHashCode();
		}
		public override bool Equals(dynamic b1, dynamic b2)
		{

			string a = isString(b1) ? (string)b1 : b1.ToString();

			string b = isString(b2) ? (string)b2 : b2.ToString();
			
			if (a == b)
				return  true  ; else return  false  ;
		}

		bool isString(dynamic value) { if ((string)value.GetType().ToString() == "System.String") return true; else return false; }

	 
	 
	}
	public class DICTENumerator : IEnumerator
	{

		iDict dict;
		 

		string[] keys; 
		int position = -1;

		public DICTENumerator(iDict fDict)
		{ dict = fDict;
			// The key list is read once here, and MoveNext and Current then walk it by index.
			keys = dict.K();
		}
		//IEnumerator
		public bool MoveNext()
		{
			position++;
			// Position starts at -1, so the first call moves to index 0; with three keys, the
			// fourth call returns false.
			return (position < keys.Length);
		}
		//IEnumerator
		public void Reset()
		{
			position = -1;
		}
		//IEnumerator
		object IEnumerator.Current
		{
			get
			{
				return Current;
			}
		}
		public Object Current
		{
			get
			{
				// Yields the value stored under the current key, not the key itself.
				return dict[keys[position]];
			}


		}

	}



} // namespace
