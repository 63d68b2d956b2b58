using System;
using System.Text;
using XRemoting.XInfo;
using System.Globalization;
using XRemoting.Flow;
using System.Collections;

namespace XRemoting.Commons
{
	internal class Utilities
	{	

		/// <summary>
		/// Removes a string in an array at certain index
		/// </summary>
		internal static string[] RemoveElement(string[] originalArray, int index)
		{
			string[] returnedArray;


			// An out-of-range index, including negative values and any index on an empty array,
			// returns an unchanged copy instead of throwing.
			if(index >= 0 && index < originalArray.Length && originalArray.Length > 0)
			{
																			
				// Example: a length of 5 with index 2 gives 4 elements, in the order 0, 1, 3, 4.
				int newLenght = originalArray.Length -1;
				returnedArray = new string[newLenght];

				
				//Copia senza l'elemento passato
				int j = 0;	
				for(int i = 0; i < originalArray.Length; i++)
				{
					if(i != index)
					{					
						returnedArray[j] = originalArray[i];
						j++;
					}					
				}
			}
			else
			{
				//Creazione dell'array 
				returnedArray = new string[originalArray.Length];
			
				//Copia
				for(int i = 0; i < originalArray.Length; i++)
				{
					returnedArray[i] = originalArray[i];
				}

			}

		
			return returnedArray;
		
		}

		/// <summary>
		/// Split functions
		/// </summary>
		internal static string[] Split( string data, string separator )
		{
			// Fix for problem whereby data["blah"].Split()
			// ignored the first and last empty fields, because
			// they were empty strings not empty elements
			if ( separator.Length == 1 )
				return data.Split(separator[ 0 ]);

			// Multi-character separators go through SplitList, which keeps empty leading and
			// trailing fields.
			return (string[])SplitList( data, separator ).ToArray( typeof( string ) );
		}


		/// <summary>
		/// Parser alternativo per le stringhe.
		/// 
		/// Note : la funzione <c>string.Split()</c> .Net è bacata se la stringa che gli è
		/// stata passata contiene all'inizio o alla fine separatori multi carattere :(
		/// </summary>
		internal static ArrayList SplitList( string data, string separator)
		{
			ArrayList  strings = new ArrayList( 16 );

			int Start  = 0;
			// Matching uses culture-sensitive IndexOf. An empty separator matches at 0 every time
			// and never advances, so the loop never ends.
			int Offset = data.IndexOf( separator );

			while( Offset > -1 )
			{
				strings.Add( data.Substring( Start, Offset - Start ) );
				Start = Offset + separator.Length;
				Offset = data.IndexOf( separator, Start );
			}

			// Always adds one last element. Example: "a##b##" with "##" gives "a", "b" and "".
			strings.Add( Start < data.Length? data.Substring( Start ) : string.Empty );

			return strings;
		}

        /// <summary>
        /// Converte una datetime in un formato DB a 8 cifre
        /// </summary>
        /// <param name="dateTimeParam">la data</param>
        internal static string ToDbDatetime8(DateTime dateTimeParam)
        {
            return dateTimeParam.ToString("yyyyMMdd", DateTimeFormatInfo.InvariantInfo); 
        }
 
        /// <summary>
        /// Converte una datetime in un formato DB a 17 cofre
        /// </summary>
        /// <param name="dateTimeParam">la data</param>
        internal static string ToDbDatetime17(DateTime dateTimeParam)
        {
            // The date is padded with nine zeros, giving midnight in the 17-digit layout. Example:
            // 5 March 2024 gives "20240305000000000".
            return dateTimeParam.ToString("yyyyMMdd", DateTimeFormatInfo.InvariantInfo) + "000000000"; 
        }



		/// <summary>
		/// Converte una data string in tipo DateTime
		/// </summary>
		internal static DateTime ConvertDBDate(string databaseDate)
		{
			DateTime convertedDate = DateTime.MinValue;

			//Controllo che la dimensioni della Stringa
            if (databaseDate.Length >= 17)
            {
				// The 17-character layout is yyyyMMddHHmmssfff. Extra characters after 17 are
				// ignored. Non-digits or out-of-range parts throw.
				convertedDate = new DateTime(int.Parse(databaseDate.Substring(0,4)), int.Parse(databaseDate.Substring(4,2)), int.Parse(databaseDate.Substring(6,2)), int.Parse(databaseDate.Substring(8,2)), int.Parse(databaseDate.Substring(10,2)), int.Parse(databaseDate.Substring(12,2)), int.Parse(databaseDate.Substring(14,3)));
			}	
			else if (databaseDate.Length == 8 && (databaseDate.Contains(":")))
			{
				//Convertione da stringa orario di 8 cifre a tipo DateTime
                //Bisogna mettere la data attuale , se si mette 1/1/1900 PDF mette normalmente 30/12/1899e 
                //il confronto con DateTime.MinValue va a falsa
				DateTime myDate = DateTime.Now; 
				// A time-only value "HH:mm:ss" gets today's date, so the result is greater than
				// MinValue. Year, month and day are read from the same Now.
				convertedDate = new DateTime(myDate .Year, myDate.Month, myDate.Day, int.Parse(databaseDate.Substring(0,2)), int.Parse(databaseDate.Substring(3,2)), int.Parse(databaseDate.Substring(6,2)));
			}
			else if (databaseDate.Length == 8)
			{
				
				//Convertione da stringa orario di 8 cifre a tipo DateTime
				convertedDate = new DateTime(int.Parse(databaseDate.Substring(0,4)), int.Parse(databaseDate.Substring(4,2)), int.Parse(databaseDate.Substring(6,2)));
		
			}		
            
			

			// Any other length returns DateTime.MinValue, which callers treat as "no date".
			return convertedDate;
		}

		/// <summary>
		/// Converte una data string in tipo DateTime e poi in una stringa del formato specificato
		/// </summary>
		internal static string ConvertDBDate(string databaseDate, string format)
		{
			//Conversione données BASE => DateTime
			DateTime returnDate = ConvertDBDate(databaseDate);

			//Eventuale conversione tipo DateTime in stringa con il formato desiderato
			if(returnDate > DateTime.MinValue)
			{
				return returnDate.ToString(format, DateTimeFormatInfo.InvariantInfo);
			}
			else
			{
				//Restituisce stringa vuota se non viene effettuato il controllo
				return string.Empty;
			}
		
		}

		
		/// <summary>
		/// Converte un stringa in DateTime in un formato data time di default
		/// </summary>
		internal static string ConvertDBDateToTime(string databaseDate)
		{
			return ConvertDBDate(databaseDate, "HH:mm:ss.ff");
		}

		/// <summary>
		/// Converte un stringa in DateTime nel formato data definito nel XInfoCulture.
		/// </summary>
		internal static string ConvertDBDateToDate(string databaseDate)
		{			
			return ConvertDBDate(databaseDate, XInfo.XInfoCulture.DateTimeFormat.ShortDatePattern);
		}

		/// <summary>
		/// Converte un stringa in DateTime nel formato data time definito nel XInfoCulture.
		/// </summary>
		internal static string ConvertDBDateToDateTime(string databaseDate)
		{
			string dateTimeFormat = XInfo.XInfoCulture.DateTimeFormat.ShortDatePattern + " HH:mm:ss.ff";
			return ConvertDBDate(databaseDate, dateTimeFormat);
		}
        

		/// <summary>
		///	Applica una maschera X (nascondi) alla stringa passata in ingresso
        /// secondo le regole del mascheramento M427
		/// </summary>
		internal static string MaskM427(string valueToMask) 
		{
			// Example: "123456789012" gives "1234XX789012".
			return MaskValue(4, 2, 7, valueToMask);
		}

        /// <summary>
        ///	Applica una maschera X (nascondi) alla stringa passata in ingresso
        /// secondo le regole del mascheramento M424
        /// </summary>
        internal static string MaskM424(string valueToMask)
        {
            return MaskValue(4, 2, 4, valueToMask);
        }


		/// <summary>
		/// Applica una maschera X (nascondi) alla stringa passata in ingresso
		/// secondo le regole di mascheramento standard esposte nelle specifiche
		/// </summary>
		internal static string MaskValue(int first, int middle, int end, string valueToMask) 
		{
			StringBuilder maskedValue = new StringBuilder();
			bool mask = false;
			// The first visible run is first characters long because the counter starts at 0. Each
			// later visible run is one longer than the value stored here.
			int actualMaskSize = first - 1;
			int counter = 0;
			int maxSize = middle;

			char[] array = valueToMask.ToCharArray( 0, valueToMask.Length );

			for(int i = 0; i <= valueToMask.Length - 1; i++) 
			{
				// Spaces are copied as they are and do not advance the counter, so they never
				// affect where masking starts or stops.
				if (array[i] != ' ') 
				{
					if (!mask) 
					{
						maskedValue.Append(array[i]);
						if(counter >= actualMaskSize) 
						{
							mask = true;
							counter = 0;
						}
					} 
					else 
					{						
						maskedValue.Append("X");
													
						// Each masked run is middle + 1 characters, since counter starts at 0 when
						// the run begins.
						if(counter >= maxSize) 
						{
							mask = false;
							counter = 0;
							// Alternation: after the first masked run, the next visible run uses
							// end; after that, runs use first. Because first is never equal to
							// first - 1, every later run uses end.
							if (actualMaskSize == first - 1) 
							{
								actualMaskSize = end;
							} 
							else 
							{
								actualMaskSize = first;
							}
						}
					}
					counter++;
				}
				else
				{
					maskedValue.Append(array[i]);
				}
			}
			return maskedValue.ToString();
		}



		/// <summary>
		/// Restituisce le ore contenute in dbTime
		/// </summary>
		/// <param name="dbTime">orario in formato DB</param>
		internal static int GetHours(string dbTime)
		{
			// dbTime must hold at least two digits at the start; GetMinutes reads the next two.
			// Example: "0930" gives 9 and 30.
			return int.Parse(dbTime.Substring(0, 2));			
		}

		/// <summary>
		/// Restituisce i minuti contenuti in dbTime
		/// </summary>
		/// <param name="dbTime">orario in formato DB</param>
		internal static int GetMinutes(string dbTime)
		{
			return int.Parse(dbTime.Substring(2, 2));
		}
	}
}
