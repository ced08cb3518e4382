/*
 * Gives any object a test for null, DBNull or empty text, and reads, writes or invokes public
 * members by name through reflection. Gives strings emptiness checks and a length cap, plus
 * wrappers that pass the string on to the Resources.Validators and Resources.Convert helpers.
 */
using System;
using System.Web;
using System.Reflection;

using Resources;
using System.Data;
using System.Runtime.CompilerServices;
using System.Security;
using System.Linq.Expressions;
using System.Xml.XPath;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.Web.UI.HtmlControls;

    public static class ExtensionMethods
    {
        #region Objects
        #region IsNullOrEmpty
        /// <summary>
        /// True for null, for DBNull.Value, or when ToString() gives an empty string. So the number
        /// 0 is not empty, because it prints as "0".
        /// </summary>
        public static bool IsNullOrEmpty(this object value)
        {
            return (value == null) || value == DBNull.Value || value.ToString().Empty();
        }
        #endregion

        #region SetFieldValue
        /// <summary>
        /// Looks for a public field first and tries a property of the same name only when no field
        /// matches. If neither exists, nothing is set and no error is raised. A value of the wrong
        /// type makes the reflection setter throw.
        /// </summary>
        public static void SetFieldValue(this object target, string FieldName, object FieldValue)
        {
            Type TargetType = target.GetType();

            FieldInfo fi = TargetType.GetField(FieldName);
            if (fi != null)
                fi.SetValue(target, FieldValue);
            else
            {
                PropertyInfo pi = TargetType.GetProperty(FieldName);
                if (pi != null)
                    pi.SetValue(target, FieldValue, null);
            }
        }
        #endregion
        #region GetFieldValue
        /// <summary>
        /// Uses the same field-then-property order as SetFieldValue. It returns null both when no
        /// member matches and when the member holds null, so a caller cannot tell the two apart.
        /// </summary>
        public static object GetFieldValue(this object target, string FieldName)
        {
            object FieldValue = null;
            Type TargetType = target.GetType();

            FieldInfo fi = TargetType.GetField(FieldName);
            if (fi != null)
                FieldValue = fi.GetValue(target);
            else
            {
                PropertyInfo pi = TargetType.GetProperty(FieldName);
                if (pi != null)
                    FieldValue = pi.GetValue(target, null);
            }

            return FieldValue;
        }
        #endregion
        #region InvokeMethod
        /// <summary>
        /// The method is resolved by name alone, and Arguments must match its parameter list in
        /// count and type for Invoke to succeed.
        /// </summary>
        public static void InvokeMethod(this object target, string MethodName, object[] Arguments)
        {
            Type TargetType = target.GetType();

            MethodInfo mi = TargetType.GetMethod(MethodName);
            mi.Invoke(target, Arguments);
        }
        #endregion
        #endregion

        #region Strings
        #region Empty
        public static bool Empty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }
        #endregion

        #region NotEmpty
        public static bool NotEmpty(this string value)
        {
            return !string.IsNullOrEmpty(value);
        }
        #endregion

        #region IsNumeric
        public static bool IsNumeric(this string value)
        {
            return Resources.Validators.IsNumeric(value);
        }
        #endregion

        #region ToPersianNumbers
        public static string ToPersianNumbers(this string value)
        {
            return Resources.Convert.ToPersianNumbers(value);
        }
        #endregion

        #region ToSeparatedNumeric
        public static string ToSeparatedNumeric(this string value)
        {
            return Resources.Convert.ToSeparatedNumeric(value);
        }
        #endregion

        #region LimitLengthTo
        /// <summary>
        /// Keeps the first Length characters, so "abcdef" with 4 gives "abcd". A null value throws
        /// on Length. A negative Length always passes the comparison and makes Substring throw.
        /// </summary>
        public static string LimitLengthTo(this string value, int Length)
        {
            if (value.Length > Length)
                return value.Substring(0, Length);
            else
                return value;
        }
        #endregion
        #endregion
    }
