/*
 * Checks phone-number input one character at a time. It rejects non-digits by returning char 0 and
 * builds the text into the form (ddd) ddd-dddd by adding the digit plus any bracket, space or
 * hyphen its position needs.
 */
using UnityEngine;

namespace TMPro
{
	[System.Serializable]
	public class TMP_PhoneNumberValidator : TMP_InputValidator
	{
		// Custom Phone Number Field Validator
		public override char Validate(ref string text, ref int pos, char ch)
		{
			Debug.Log("Trying to validate...");
			if (ch < '0' || ch > '9')
				return (char)0;
			
			int length = text.Length;

			// Only the pass where i equals the current length changes text, and the caret pos from
			// that last pass is kept; for example "(12" plus '3' becomes "(123) " with pos 6, and
			// text of 14 or more characters is left as is with pos 14.
			for (int i = 0; i < length + 1; i++)
			{
				switch (i)
				{
					case 0:
						if(i == length) text = "(" + ch;
						pos = 2;
						continue;
					case 1:
						if (i == length) text = text + ch;
						pos = 2;
						continue;
					case 2:
						if (i == length) text = text + ch;
						pos = 3;
						continue;
					case 3:
						if (i == length) text = text + ch + ") ";
						pos = 6;
						continue;
					case 4:
						if (i == length) text = text + ") " + ch;
						pos = 7;
						continue;
					case 5:
						if (i == length) text = text + " " + ch;
						pos = 7;
						continue;
					case 6:
						if (i == length) text = text + ch;
						pos = 7;
						continue;
					case 7:
						if (i == length) text = text + ch;
						pos = 8;
						continue;
					case 8:
						if (i == length) text = text + ch + "-";
						pos = 10;
						continue;
					case 9:
						if (i == length) text = text + "-" + ch;
						pos = 11;
						continue;
					case 10:
						if (i == length) text = text + ch;
						pos = 11;
						continue;
					case 11:
						if (i == length) text = text + ch;
						pos = 12;
						continue;
					case 12:
						if (i == length) text = text + ch;
						pos = 13;
						continue;
					case 13:
						if (i == length) text = text + ch;
						pos = 14;
						continue;
				}
			}
			return ch;
		}
	}
}
