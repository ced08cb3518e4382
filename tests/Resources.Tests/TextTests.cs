/*
 * Checks the text and security helpers: national-code validation with a suggested correction,
 * numeric checks and digit grouping, Persian digits, reflection-based member access, trace-code
 * encoding, and keyed encryption.
 */
using Resources.Security;
using Xunit;

namespace Resources.Tests
{
    public class TextTests
    {
        [Fact]
        public void NationalCodeIsCheckedByItsCheckDigit()
        {
            Assert.True(Validators.IsValidNationalCode("0012345679"));

            string suggestion;
            Assert.False(Validators.IsValidNationalCode("0012345670", out suggestion));
            // When the check digit is wrong, the out value gives the same code with a corrected
            // last digit.
            Assert.Equal("0012345679", suggestion);
            // Eight and nine digits are padded with zeros; a leading 000 is refused.
            Assert.True(Validators.IsValidNationalCode("12345679"));
            Assert.False(Validators.IsValidNationalCode("0001234567"));
            Assert.False(Validators.IsValidNationalCode("12a4567890"));
            // Only 8 to 10 plain digits are a code.
            Assert.False(Validators.IsValidNationalCode("00123456790"));
            // Grouping commas are refused in a code, unlike in IsNumeric below.
            Assert.False(Validators.IsValidNationalCode("12,345,679"));
        }

        [Fact]
        public void IsNumericTakesSignAndSeparators()
        {
            // Commas, a sign and a space after the sign are accepted. Null gives false rather than
            // an exception.
            Assert.True(Validators.IsNumeric("-1,234.5"));
            Assert.True(Validators.IsNumeric("+ 12"));
            Assert.False(Validators.IsNumeric("12a"));
            Assert.False(Validators.IsNumeric(null));
        }

        [Fact]
        public void NumbersTurnPersianAndGrouped()
        {
            // Only the digits become Persian digits; the other text stays as it is.
            Assert.Equal("تلفن ۰۹۱۲۳", "تلفن 09123".ToPersianNumbers());
            Assert.Equal("1,234,567", "1234567".ToSeparatedNumeric());
            // Only the integer part is grouped, and the sign and fraction are kept. The separator
            // is the second argument.
            Assert.Equal("-12/345.678", Convert.ToSeparatedNumeric("-12345.678", "/"));
            Assert.Equal("123", Convert.ToSeparatedNumeric("123"));
            // Text that is not a number comes back unchanged.
            Assert.Equal("12ab", Convert.ToSeparatedNumeric("12ab"));
        }

        [Fact]
        public void ExtensionMethodsReachMembersByName()
        {
            Holder holder = new Holder();
            // SetFieldValue reaches a field or a property by name. InvokeMethod with no arguments
            // then runs Twice, which turns "a" into "aa".
            holder.SetFieldValue("Field", "a");
            holder.SetFieldValue("Property", 5);
            holder.InvokeMethod("Twice", new object[0]);
            Assert.Equal("aa", holder.GetFieldValue("Field"));
            Assert.Equal(5, holder.GetFieldValue("Property"));
            // An unknown member name gives null.
            Assert.Null(holder.GetFieldValue("Missing"));

            Assert.True(System.DBNull.Value.IsNullOrEmpty());
            Assert.True("".Empty());
            Assert.True("x".NotEmpty());
            // Longer text is cut to the limit, and shorter text is left as it is.
            Assert.Equal("abc", "abcdef".LimitLengthTo(3));
            Assert.Equal("ab", "ab".LimitLengthTo(3));
        }

        /// <summary>
        /// Reflection target with one field, one property and one method.
        /// </summary>
        public class Holder
        {
            public string Field;
            public int Property { get; set; }
            public void Twice() { Field += Field; }
        }

        [Fact]
        public void TraceCodeRoundTripsAndRefusesTampering()
        {
            string code = WebTraceCodes.EnCode(12345);
            Assert.Equal(12345, WebTraceCodes.DeCode(code));
            // Decoding ignores letter case. An extra character or a two-letter code gives -1.
            Assert.Equal(12345, WebTraceCodes.DeCode(code.ToLower()));
            Assert.Equal(-1, WebTraceCodes.DeCode(code + "1"));
            Assert.Equal(-1, WebTraceCodes.DeCode("AB"));
        }

        [Fact]
        public void EncryptedTextComesBackOnlyWithItsKey()
        {
            string secret = Cryptography.Encrypt("123,user,pass");
            Assert.Equal("123,user,pass", Cryptography.Decrypt(secret));
            // Decrypting with another key does not give back the plain text.
            Assert.NotEqual("123,user,pass", Cryptography.Decrypt(secret, "another key"));
            Assert.Equal("متن", Cryptography.Decrypt(Cryptography.Encrypt("متن", "k"), "k"));
            // Persian plain text round-trips with both a Latin and a Persian key.
            Assert.Equal("متن", Cryptography.Decrypt(Cryptography.Encrypt("متن", "کلید"), "کلید"));
            // Input that is not Base64 gives an empty string rather than an exception.
            Assert.Equal("", Cryptography.Decrypt("not base64!"));
        }
    }
}
