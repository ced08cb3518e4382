using System;
using System.Text;

namespace Resources.Security{

	/// <summary>
	/// این کلاس توابع کدگذاری و کدگشایی کد پیگیری در مسائل تحت وب را پیاده سازی می کند
	/// </summary>
	public class WebTraceCodes{

		/// <summary>
		/// این تابع کد پیگیری مورد نظر را تبدیل به عدد می کند
		/// </summary>
		/// <param name="WebTraceCode"></param>
		/// <returns></returns>
		public static int DeCode(string WebTraceCode){
			// Codes shorter than three characters cannot hold the three-character checksum, so
			// they are rejected with -1 before any parsing.
			if (string.IsNullOrEmpty(WebTraceCode) || WebTraceCode.Length < 3)
				return -1;
			// Undoes the pairwise character swap applied by EnCode; the swap is its own inverse,
			// so the same routine serves both directions. EnCode writes upper case only, so a code
			// typed in lower case is read in upper case.
			WebTraceCode=Unscramble(WebTraceCode.ToUpper());

			int WebTraceCodeAsInt=-1;
            // The last three characters are the checksum; the rest is the base-36 payload.
            string BitSumProduct = WebTraceCode.Substring(WebTraceCode.Length - 3);
			WebTraceCode=WebTraceCode.Substring(0,WebTraceCode.Length-3);

            // The checksum is recomputed from the payload and compared as text, so a mismatch in
            // any character returns -1.
            if (StrBitSum(WebTraceCode) == BitSumProduct)
                WebTraceCodeAsInt = Bitxor(Base36ToDec(WebTraceCode), 173);
            else
                WebTraceCodeAsInt = -1;
			return WebTraceCodeAsInt;
		}
		/// <summary>
		/// این تابع کد پیگیری مورد نظر را از یک عدد تولید می کند
		/// </summary>
		/// <param name="WebTraceCode"></param>
		/// <returns></returns>
		public static string EnCode(int WebTraceCode){
			// XOR with 173 is reversed by the same XOR in DeCode. A negative input gives an empty
			// payload because DecToBase36 only loops while the value is positive.
			string WebTraceCodeAsStr=DecToBase36(Bitxor(WebTraceCode,173));
			// The checksum is taken over the upper-case payload so that it matches DeCode, which
			// compares against the payload after the swap is undone. Example: an input of 0 gives
			// 0 XOR 173 = 173, which is "4T".
			WebTraceCodeAsStr+=StrBitSum(WebTraceCodeAsStr.ToUpper());
			return Scramble(WebTraceCodeAsStr);
		}

		/// <summary>
		/// این تابع برای تبدیل اعداد دهدهی به مبناي 36 به کار می رود
		/// </summary>
		/// <param name="DecValue"></param>
		/// <returns></returns>
		private static string DecToBase36(int DecValue) {
            // A single space stands in for an empty result so that digits can be prepended;
            // TrimEnd removes it afterwards. Zero becomes "0".
            string result = (DecValue == 0) ? "0" : " ";

			while (DecValue > 0) {
				int modulo = DecValue % 36;
				DecValue = DecValue / 36;
                if (modulo < 10)
                    result = modulo.ToString() + result;
                else
                    result = char.ConvertFromUtf32(55 + modulo).ToString() + result;
			}
			return result.TrimEnd();
        }
		private static string Scramble(string str){
			return SwapPairs(str);
		}

		/// <summary>
		/// این تابع حرف های یک متن را دو به دو جابجا می کند
		/// </summary>
		/// <param name="str"></param>
		/// <returns></returns>
		private static string SwapPairs(string str){
			StringBuilder result=new StringBuilder("");
			int strLen=str.Length;
			char[] strChrArray=str.ToCharArray();
			int Cntr=0;
			if (strLen<2)
				result.Append(str);
			else {
				// Swaps each adjacent pair of characters. When the length is odd, the last
				// character stays where it is, so "ABCDE" becomes "BADCE".
				while(Cntr<strLen-1){
					result.Append(strChrArray[Cntr+1]);
					result.Append(strChrArray[Cntr]);
					Cntr+=2;
				}
				if (Cntr<strLen)
					result.Append(strChrArray[Cntr]);
			}
			return result.ToString();
		}
		private static int Bitxor(int WebTraceCode,int number){
			
			return WebTraceCode^number;
		}
		private static int Base36ToDec(string Base36Value) {
            int result = 0;
			int element,asciiOfChar;
            int A = System.Convert.ToInt32('A');
            int Z = System.Convert.ToInt32('Z');

			Base36Value=Base36Value.Trim().ToUpper();

            int i = -1;
			foreach (char chr in Base36Value.ToCharArray()) {
                i++;
                if (Resources.Validators.IsNumeric(chr.ToString()))
                    element = System.Convert.ToInt32(chr.ToString());
                else {
                    asciiOfChar = System.Convert.ToInt32(chr);
                    if (A <= asciiOfChar && Z >= asciiOfChar) {
                        // Letters are treated as digit values 10 to 35, mirroring DecToBase36.
                        element = asciiOfChar - 55;
                    }
                    else {
                        // Any other character ends parsing, and the digits read so far keep their
                        // full place weights.
                        break;
                    }
                }
                // The place weight is 36 raised to the number of characters remaining after this
                // one.
                result += element * (int)Math.Pow(36, Base36Value.Length - (i + 1));
			}
			return result;
		}

		/// <summary>
		/// این تابع حاصل جمع بیت های استرینگ عنوان شده را محاسبه می کند
		/// </summary>
		/// <param name="str"></param>
		/// <returns></returns>
		private static string StrBitSum(string str){
			int bitSumProduct=0;
			string returnStr="";
			foreach(char chr in str.ToCharArray())
				bitSumProduct+=BitSum(chr);

			// Keeps the sum below 36^3 so that it fits in three base-36 digits.
			bitSumProduct%=46656;
            // Padding to three characters fixes the checksum width that DeCode strips off.
            returnStr = DecToBase36(bitSumProduct).PadLeft(3, '0');
			return returnStr;
		}


		private static int BitSum(char chr){
			int chrAsInt=System.Convert.ToInt32(chr);
			int bit1,bit2,bit3,bit4,bit5,bit6,bit7,bit0;
			// Padding to 8 bits assumes character codes below 256; a wider code gives a longer
			// binary string, and only its first eight digits are summed.
			string binaryChr=System.Convert.ToString(chrAsInt,2).PadLeft(8,'0');
			bit1=System.Convert.ToInt32(binaryChr.Substring(0,1));
			bit2=System.Convert.ToInt32(binaryChr.Substring(1,1));
			bit3=System.Convert.ToInt32(binaryChr.Substring(2,1));
			bit4=System.Convert.ToInt32(binaryChr.Substring(3,1));
			bit5=System.Convert.ToInt32(binaryChr.Substring(4,1));
			bit6=System.Convert.ToInt32(binaryChr.Substring(5,1));
			bit7=System.Convert.ToInt32(binaryChr.Substring(6,1));
			bit0=System.Convert.ToInt32(binaryChr.Substring(7,1));

			// Each character contributes its count of set bits times 678.
			return ((bit1 + bit3 + bit5 + bit7 + bit2 + bit4 + bit6 + bit0)*678);
		}
		private static string Unscramble(string str){
			return SwapPairs(str);
		}
	}
}
