/*
 * Feeds the digits 1234567890 one by one to a TMP_PhoneNumberValidator, expecting each to be
 * accepted with the caret at the text's end. The result must read (123) 456-7890, and a letter
 * must be refused with char 0, leaving the text unchanged.
 */
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class BuildTests
    {
        [Fact]
        public void PhoneNumberValidatorFormatsDigitsAsTheyAreTyped()
        {
            var validator = ScriptableObject.CreateInstance<TMP_PhoneNumberValidator>();
            string text = "";
            int pos = 0;
            foreach (char digit in "1234567890")
            {
                char accepted = validator.Validate(ref text, ref pos, digit);
                Assert.Equal(digit, accepted);
                Assert.Equal(text.Length, pos);
            }
            Assert.Equal("(123) 456-7890", text);

            Assert.Equal((char)0, validator.Validate(ref text, ref pos, 'a'));
            Assert.Equal("(123) 456-7890", text);
        }
    }
}
