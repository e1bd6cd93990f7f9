using System;
using Cynotor;
using Cynotor.Ng;
using Cynotor.Ng.Messaging;
using Cynotor.Ng.Database.Message.Private;
using Cynotor.Ng.LogTrace;
using mlt = Cynotor.Ng.Database.Message.Private.PrivateDatabaseMessage;

namespace Cynotor.Ng.Database.Message
{
	/// <summary>
	/// Klasse definiert eine DatabaseMessage für das erstellen von Datenbankoperationen<br/>
	/// Das Interface selbst muss noch versendet werden<br/>
	/// Die DatabaseMessage wird ausschließlich über MSMQ transportiert<br/>
	/// Sie wird in der Regel von einem Windows Service interpretiert und ausgeführt<br/>
	/// </summary>
	public class DatabaseMessage
	{
		#region Konstruktor                                                                                                  
		public DatabaseMessage()
		{
			// Every DatabaseMessage works on the one shared PrivateDatabaseMessage.Instance.
			// Creating a new DatabaseMessage clears everything built so far, including queries and
			// flags. A message must therefore be sent before the next one is constructed, and two
			// messages cannot be built side by side.
			PrivateDatabaseMessage.Instance.Clear();

			PrivateDatabaseMessage.Instance.ieClientIdentification.Present = true;
			// The client identification holds name, instance, machine and version, for example
			// "App[1] @ HOST (1.0)". Send builds the queue label the same way but puts the
			// description in place of the version.
			PrivateDatabaseMessage.Instance.ieClientIdentification.sClientIdentification = String.Format("{0}[{1}] @ {2} ({3})", cynotor.ng.ApplicationName, cynotor.ng.ApplicationInstance, Environment.MachineName, cynotor.ng.ApplicationVersion); // Feld wird automatisch gefüllt
			PrivateDatabaseMessage.Instance.ieClientIdentification.sClientProcessName = cynotor.ng.ApplicationName;                                                                     // Feld wird automatisch gefüllt
		}
		#endregion
		#region GetMessage                                                                                                     
		/// <summary>
		/// Gibt eine Referenz der internen <see cref="PrivateDatabaseMessage"/> <br/>
		/// Benötigt wird die interne Referenz für eine <see cref="Cynotor.Ng.Messaging.CMessage"/> SendMessage Methode
		/// </summary>
		public PrivateDatabaseMessage GetMessage
		{
			get
			{
				// This returns the shared singleton, not a copy. Changes made through it affect
				// every DatabaseMessage and every later send.
				return PrivateDatabaseMessage.Instance;
			}
		}
		#endregion                                                                                                             
		#region Flags                                                                                                          
		/// <summary>
		/// Datenbankänderunen werden nicht durch den Service ausgeführt, sondern von einem Debugwindow angezeigt
		/// </summary>
		public bool Sandbox
		{
			get
			{
				return PrivateDatabaseMessage.Instance.ieSandBoxAction.Present;
			}
			set
			{
				// The flag is kept as the Present marker of the element. Setting it to false
				// removes the element from the message instead of sending the value false.
				PrivateDatabaseMessage.Instance.ieSandBoxAction.Present = value;
			}
		}
		/// <summary>
		/// Diese DatabaseMessage darf auf keinen Fall mit anderen nicht bulkfähigen DatabaseMessages in einer Transaction organisiert werden
		/// </summary>
		public bool NotBulkable
		{
			get
			{
				return PrivateDatabaseMessage.Instance.ieNotBulkable.Present;
			}
			set
			{
				PrivateDatabaseMessage.Instance.ieNotBulkable.Present = value;
			}
		}
		/// <summary>
		/// Markiert diese Datanbankmessage als "Ignore Duplicate"<br/>
		/// Ignore duplicate bedeutet. Das die Datanbankoperation ausgeführt wird<br/>
		/// Bei einem Datenbank Duplicate Event (nur primary Key violation im Moment) wird der Datenbankfehler ignoriert
		/// </summary>
		public bool IgnoreDuplicate
		{
			get
			{
				return PrivateDatabaseMessage.Instance.ieIgnoreDuplicate.Present;
			}
			set
			{
				PrivateDatabaseMessage.Instance.ieIgnoreDuplicate.Present = value;
			}
		}
		#endregion
		#region AddNonQuery                                                                                                    
		/// <summary>
		/// Fügt eine Non-Query DatabaseMessage der Transaction hinzu<br/>
		/// Non Query DatabaseMessages sind zum Beispiel Insert Statements oder Stored Procedures
		/// </summary>
		public NonQuery AddNonQuery(string sQuery)
		{
			// The NonQuery adds itself to the transaction in its constructor, so even an unused
			// return value leaves the statement in the message.
			return new NonQuery(sQuery);
		}
		#endregion
		#region CreateQuery                                                                                                    
		/// <summary>
		/// Erstellt eine Query für ein Streaming Select. Sollen Queries ausgeführt, die Datensätze als Ergebnis zurückliefert (Select), dann muss diese Funktion verwendet werden.<br/>
		/// DieDatenbank Nachricht haben Transaktionscharakter. D.h. alle zu dieser Transaktion gehörenden Datanbankbefehle werden in einer DB-Transaktion abgehandelt.<br/>
		/// Aber, dies ist nur so - wenn kein Select Statement in dieser transaction auftaucht. Ansonsten werden die nach diesem Select folgenden Transactionen <br/>
		/// in eine neue Transaction gepackt.<br/>
		/// Wollen Sie also ein Select Kommando ausführen, dann wird dieses als letztes in diese Transaktion Aufgenommen.<br/>
		/// Mit Select gemachte Aussagen sind also immer in einer getrennten Transaction.
		/// </summary>
		public Query CreateQuery(String sQuery)
		{
			// Creating a query marks ieQuery as present on the shared instance and replaces any
			// query set before.
			return new Query(sQuery);
		}
		#endregion                                                                                                             
		#region Query                                                                                                          

		/// <summary>
		/// Definition einer Stream Query
		/// </summary>
		public class Query
		{
			internal Query(string sQuery)
			{
				PrivateDatabaseMessage.Instance.ieQuery.Present = true;
				PrivateDatabaseMessage.Instance.ieQuery.sQuery = sQuery;

				// A message holds only one stream query. Creating a second query replaces its text
				// and drops the parameters added so far, but keeps the list itself.
				if (PrivateDatabaseMessage.Instance.ieQuery.arrParameterTable != null)
					PrivateDatabaseMessage.Instance.ieQuery.arrParameterTable.Clear();
			}

			/// <summary>
			/// Fügt der Query einen Stringparameter hinzu
			/// </summary>
			public void AddParameter_String(string Value, string ParameterName = "")
			{
				// Query parameters have no row or column index. Every call appends a new column
				// holding exactly one row, so the order of the calls is the parameter order.
				mlt.ColumnData oColumnData = AddColumn();
				oColumnData.eColumnType = mlt.EColumnType.ctString;
				oColumnData.sColumnOrParameterName = ParameterName;

				CBoolField Isnull = new CBoolField();
				CStringField Value2 = new CStringField();
				CIntField AutoTruncateLength = new CIntField();

				oColumnData.arrRowString.Add(Value2);
				oColumnData.arrRowIsNullValue.Add(Isnull);
				// The truncate entry is added for every type, even when it is not used. All three
				// per-row lists must stay the same length.
				oColumnData.arrRowTruncateLengthOrMilliSeconds.Add(AutoTruncateLength);


				// A truncate length of 0 means no truncation is requested.
				AutoTruncateLength.Value = 0;

				if (Value == null)
				{
					Isnull.Value = true;
				}
				else
				{
					Isnull.Value = false;
					Value2.Value = Value;
				}
			}

			/// <summary>
			/// Fügt der Query einen Stringparameter hinzu, der auf die gewünschte Maximallänge konvertiert wird.<br/>
			/// Vorsicht: "Short Strings are Converted to long strings by paddding then with a space"
			/// </summary>
			public void AddParameter_String(string Value, int AutoTruncateLength, string ParameterName = "")
			{
				mlt.ColumnData oColumnData = AddColumn();
				oColumnData.eColumnType = mlt.EColumnType.ctString;
				oColumnData.sColumnOrParameterName = ParameterName;

				CBoolField Isnull = new CBoolField();
				CStringField Value2 = new CStringField();
				CIntField AutoTruncateLength2 = new CIntField();

				oColumnData.arrRowString.Add(Value2);
				oColumnData.arrRowIsNullValue.Add(Isnull);
				oColumnData.arrRowTruncateLengthOrMilliSeconds.Add(AutoTruncateLength2);

				if (Value == null)
				{
					Isnull.Value = true;
					// A null string never carries a truncate length, whatever length the caller
					// passed.
					AutoTruncateLength2.Value = 0;
				}
				else
				{
					Isnull.Value = false;
					Value2.Value = Value;
					AutoTruncateLength2.Value = AutoTruncateLength;
				}
			}

			/// <summary>
			/// Fügt der Query einen Binaryparameter hinzu
			/// </summary>
			public void AddParameter_Binary(byte[] Value, string ParameterName = "")
			{
				// A null array passes offset 0 and length 0. Only the null flag is stored and no
				// bytes are copied.
				if (Value == null)
				{
					AddParameter_Binary(Value, 0, 0, ParameterName);
				}
				else
				{
					AddParameter_Binary(Value, 0, Value.Length, ParameterName);
				}
			}

			/// <summary>
			/// Fügt der Query einen Binaryparameter hinzu
			/// </summary>
			public void AddParameter_Binary(byte[] Value, int Offset, int Length, string ParameterName = "")
			{
				mlt.ColumnData oColumnData = AddColumn();
				oColumnData.eColumnType = mlt.EColumnType.ctBinary;
				oColumnData.sColumnOrParameterName = ParameterName;

				CBoolField Isnull = new CBoolField();
				CBinaryField Value2 = new CBinaryField();
				CIntField AutoTruncateLength2 = new CIntField();


				oColumnData.arrRowBinary.Add(Value2);
				oColumnData.arrRowIsNullValue.Add(Isnull);
				oColumnData.arrRowTruncateLengthOrMilliSeconds.Add(AutoTruncateLength2);

				AutoTruncateLength2.Value = 0;
				if (Value == null)
				{
					Isnull.Value = true;
				}
				else
				{
					Isnull.Value = false;

					// The caller's array is stored without copying only when the whole array is
					// passed. Later changes to that array then show up in the message.
					if ((Offset == 0) && (Value.Length == Length))
					{
						Value2.Value = Value;
					}
					else
					{
						// Length is a count of bytes, not an end index. Offset 2 with Length 5
						// copies 5 bytes, the ones at index 2 to 6.
						byte[] Temp = new byte[Length];
						System.Array.Copy(Value, Offset, Temp, 0, Length);
						Value2.Value = Temp;
					}
				}
			}

			/// <summary>
			/// Fügt der Query einen Datumsparameter hinzu
			/// </summary>
			public void AddParameter_Date(DateTime Value, string ParameterName = "")
			{
				mlt.ColumnData oColumnData = AddColumn();
				oColumnData.eColumnType = mlt.EColumnType.ctDate;
				oColumnData.sColumnOrParameterName = ParameterName;

				CBoolField Isnull = new CBoolField();
				CDateField Value2 = new CDateField();
				// Value3 wird für Millisekunden in Timestamp verwendet..
				CIntField Value3 = new CIntField();

				oColumnData.arrRowDate.Add(Value2);
				oColumnData.arrRowIsNullValue.Add(Isnull);
				oColumnData.arrRowTruncateLengthOrMilliSeconds.Add(Value3);

				Value3.Value = 0;
				// A date parameter is never null because DateTime is not nullable. Only year,
				// month and day are taken, and the time part is dropped.
				Isnull.Value = false;

				Value2.Year = Value.Year;
				Value2.Month = Value.Month;
				Value2.Day = Value.Day;
			}

			/// <summary>
			/// Fügt der Query einen Zeitparameter hinzu
			/// </summary>
			public void AddParameter_Time(DateTime Value, string ParameterName = "")
			{
				mlt.ColumnData oColumnData = AddColumn();
				oColumnData.eColumnType = mlt.EColumnType.ctTime;
				oColumnData.sColumnOrParameterName = ParameterName;

				CBoolField Isnull = new CBoolField();
				CDateTimeField Value2 = new CDateTimeField();
				// Value3 wird für Millisekunden in Timestamp verwendet..
				CIntField Value3 = new CIntField();

				oColumnData.arrRowDateTime.Add(Value2);
				oColumnData.arrRowIsNullValue.Add(Isnull);
				oColumnData.arrRowTruncateLengthOrMilliSeconds.Add(Value3);

				Value3.Value = 0;
				Isnull.Value = false;

				Value2.Hour = Value.Hour;
				Value2.Minute = Value.Minute;
				// Only hour, minute and second are stored. The date fields of the entry stay at
				// their defaults, and milliseconds are not kept.
				Value2.Second = Value.Second;
			}

			/// <summary>
			/// Aktuellen Lokalen Timestamp an eine Query anhängen
			/// </summary>
			public void AddParameter_CurrentTimeStamp(string sParameterName = "")
			{
				// This uses local time. The UTC variant below uses DateTime.UtcNow, and nothing in
				// the message records which of the two was used.
				AddParameter_Timestamp(DateTime.Now, sParameterName);
			}

			/// <summary>
			/// Aktuellen Universalzeittimestamp (UTC) an die Query anhängen
			/// </summary>
			public void AddParameter_Current_UTC_TimeStamp(string sParameterName = "")
			{
				AddParameter_Timestamp(DateTime.UtcNow, sParameterName);
			}

			/// <summary>
			/// Fügt der Query einen Datumsparameter hinzu
			/// </summary>
			public void AddParameter_Timestamp(DateTime Value, string ParameterName = "")
			{
				mlt.ColumnData oColumnData = AddColumn();
				oColumnData.eColumnType = mlt.EColumnType.ctTimestamp;
				oColumnData.sColumnOrParameterName = ParameterName;

				CBoolField Isnull = new CBoolField();
				CDateTimeField Value2 = new CDateTimeField();
				CIntField Value3 = new CIntField();

				oColumnData.arrRowDateTime.Add(Value2);
				oColumnData.arrRowIsNullValue.Add(Isnull);
				oColumnData.arrRowTruncateLengthOrMilliSeconds.Add(Value3);

				Value3.Value = 0;
				Isnull.Value = false;

				Value2.Year = Value.Year;
				Value2.Month = Value.Month;
				Value2.Day = Value.Day;
				Value2.Hour = Value.Hour;
				Value2.Minute = Value.Minute;
				Value2.Second = Value.Second;
				// The milliseconds go into the truncate-length slot, because the date-time field
				// only holds whole seconds. For example, 12:30:45.678 is stored as 12:30:45 plus
				// 678.
				Value3.Value = Value.Millisecond;
			}

			/// <summary>
			/// Fügt der Query einen TinyInt Parameter (Byte) hinzu
			/// </summary>
			public void AddParameter_TinyInt(byte? Value, string ParameterName = "")
			{
				mlt.ColumnData oColumnData = AddColumn();
				oColumnData.eColumnType = mlt.EColumnType.ctTinyInt;
				oColumnData.sColumnOrParameterName = ParameterName;

				CBoolField Isnull = new CBoolField();
				CInt64Field Value2 = new CInt64Field();
				CIntField AutoTruncateLength = new CIntField();

				// All whole-number types share the Int64 row list and differ only in eColumnType.
				// The server has to rely on that type to narrow the value again.
				oColumnData.arrRowBigInt.Add(Value2);
				oColumnData.arrRowIsNullValue.Add(Isnull);
				oColumnData.arrRowTruncateLengthOrMilliSeconds.Add(AutoTruncateLength);

				AutoTruncateLength.Value = 0;

				if (!Value.HasValue)
				{
					Isnull.Value = true;
				}
				else
				{
					Isnull.Value = false;
					Value2.Value = Convert.ToInt64(Value);
				}
			}

			/// <summary>
			/// Fügt der Query einen SmallInt Parameter (Short) hinzu
			/// </summary>
			public void AddParameter_SmallInt(short? Value, string ParameterName = "")
			{
				mlt.ColumnData oColumnData = AddColumn();
				oColumnData.eColumnType = mlt.EColumnType.ctSmallInt;
				oColumnData.sColumnOrParameterName = ParameterName;

				CBoolField Isnull = new CBoolField();
				CInt64Field Value2 = new CInt64Field();
				CIntField AutoTruncateLength = new CIntField();

				oColumnData.arrRowBigInt.Add(Value2);
				oColumnData.arrRowIsNullValue.Add(Isnull);
				oColumnData.arrRowTruncateLengthOrMilliSeconds.Add(AutoTruncateLength);

				AutoTruncateLength.Value = 0;

				if (!Value.HasValue)
				{
					Isnull.Value = true;
				}
				else
				{
					Isnull.Value = false;
					Value2.Value = Convert.ToInt64(Value);
				}
			}

			/// <summary>
			/// Fügt der Query einen Integer Parameter hinzu
			/// </summary>
			public void AddParameter_Int(int? Value, string ParameterName = "")
			{
				mlt.ColumnData oColumnData = AddColumn();
				oColumnData.eColumnType = mlt.EColumnType.ctInt;
				oColumnData.sColumnOrParameterName = ParameterName;

				CBoolField Isnull = new CBoolField();
				CInt64Field Value2 = new CInt64Field();
				CIntField AutoTruncateLength = new CIntField();

				oColumnData.arrRowBigInt.Add(Value2);
				oColumnData.arrRowIsNullValue.Add(Isnull);
				oColumnData.arrRowTruncateLengthOrMilliSeconds.Add(AutoTruncateLength);

				AutoTruncateLength.Value = 0;

				if (!Value.HasValue)
				{
					Isnull.Value = true;
				}
				else
				{
					Isnull.Value = false;
					Value2.Value = Convert.ToInt64(Value);
				}
			}

			/// <summary>
			/// Fügt der Query einen BigInt Parameter (Long) hinzu
			/// </summary>
			public void AddParameter_BigInt(long? Value, string ParameterName = "")
			{
				mlt.ColumnData oColumnData = AddColumn();
				oColumnData.eColumnType = mlt.EColumnType.ctBigInt;
				oColumnData.sColumnOrParameterName = ParameterName;

				CBoolField Isnull = new CBoolField();
				CInt64Field Value2 = new CInt64Field();
				CIntField AutoTruncateLength = new CIntField();

				oColumnData.arrRowBigInt.Add(Value2);
				oColumnData.arrRowIsNullValue.Add(Isnull);
				oColumnData.arrRowTruncateLengthOrMilliSeconds.Add(AutoTruncateLength);

				AutoTruncateLength.Value = 0;

				if (!Value.HasValue)
				{
					Isnull.Value = true;
				}
				else
				{
					Isnull.Value = false;

					Value2.Value = Value.Value;
				}
			}

			/// <summary>
			/// Fügt der Query einen Double Parameter hinzu
			/// </summary>
			public void AddParameter_Double(double? Value, string ParameterName = "")
			{
				mlt.ColumnData oColumnData = AddColumn();
				oColumnData.eColumnType = mlt.EColumnType.ctDouble;
				oColumnData.sColumnOrParameterName = ParameterName;

				CBoolField Isnull = new CBoolField();
				CDecimalField Value2 = new CDecimalField();
				CIntField AutoTruncateLength = new CIntField();

				oColumnData.arrRowDecimal.Add(Value2);
				oColumnData.arrRowIsNullValue.Add(Isnull);
				oColumnData.arrRowTruncateLengthOrMilliSeconds.Add(AutoTruncateLength);

				AutoTruncateLength.Value = 0;

				if (!Value.HasValue)
				{
					Isnull.Value = true;
				}
				else
				{
					Isnull.Value = false;
					// A double is carried as a decimal. Convert.ToDecimal throws OverflowException
					// for values outside the decimal range and for NaN or Infinity, and it rounds
					// the value to about 15 significant digits.
					Value2.Value = Convert.ToDecimal(Value);
				}
			}

			/// <summary>
			/// Fügt der Query einen Float (decimal) Parameter hinzu
			/// </summary>
			public void AddParameter_Decimal(decimal? Value, string ParameterName = "")
			{
				mlt.ColumnData oColumnData = AddColumn();
				oColumnData.eColumnType = mlt.EColumnType.ctDecimal;
				oColumnData.sColumnOrParameterName = ParameterName;

				CBoolField Isnull = new CBoolField();
				CDecimalField Value2 = new CDecimalField();
				CIntField AutoTruncateLength = new CIntField();

				oColumnData.arrRowDecimal.Add(Value2);
				oColumnData.arrRowIsNullValue.Add(Isnull);
				oColumnData.arrRowTruncateLengthOrMilliSeconds.Add(AutoTruncateLength);

				AutoTruncateLength.Value = 0;

				if (!Value.HasValue)
				{
					Isnull.Value = true;
				}
				else
				{
					Isnull.Value = false;

					Value2.Value = Value.Value;
				}
			}

			/// <summary>
			/// The parameter list is created lazily on the first parameter. A query without
			/// parameters therefore keeps a null list.
			/// </summary>
			private mlt.ColumnData AddColumn()
			{
				if (PrivateDatabaseMessage.Instance.ieQuery.arrParameterTable == null)
				{
					PrivateDatabaseMessage.Instance.ieQuery.arrParameterTable = new CIEArray<mlt.ColumnData>();
				}

				mlt.ColumnData oColumnData = new mlt.ColumnData { Present = true };
				PrivateDatabaseMessage.Instance.ieQuery.arrParameterTable.Add(oColumnData);
				return oColumnData;
			}
		}
		#endregion                                                                                                             
		#region NonQuery                                                                                                       
		/// <summary>
		/// Definition einer NonQuery
		/// </summary>
		public class NonQuery
		{
			#region Konstruktor
			/// <summary>
			/// Erstellt die NonQuery und fügt sie der Transaction hinzu
			/// </summary>
			internal NonQuery(string sQuery)
			{
				_nonQuery.Present = true;
				_nonQuery.sQuery = sQuery;

				// Each NonQuery is appended to the shared transaction as soon as it is created, so
				// the order of AddNonQuery calls is the order of the statements in the
				// transaction.
				PrivateDatabaseMessage.Instance.ieTransaction.Add(_nonQuery);
			}
			#endregion
			#region SetParameter_String
			/// <summary>
			/// Fügt einen Stringparameter hinzu
			/// </summary>
			public void SetParameter_String(Int32 Row, Int32 Column, string Value, string ParameterName = "")
			{
				mlt.ColumnData oColumnData = CreateColumn(Column);
				oColumnData.eColumnType = mlt.EColumnType.ctString;
				oColumnData.sColumnOrParameterName = ParameterName;

				// A row may only be overwritten or appended directly after the last one. With
				// three rows present, Row 0 to 2 reuses the existing entries, Row 3 appends a new
				// row, and Row 4 or higher throws.
				if (oColumnData.arrRowIsNullValue.Count < Row)
				{
					throw (new IndexOutOfRangeException());
				}

				CBoolField Isnull;
				CStringField sValue;
				CIntField AutoTruncateLength;

				// The row count is taken from arrRowIsNullValue, so that list must grow in step
				// with the value list and the truncate list. Adding to only one of them would
				// shift every later row.
				if (oColumnData.arrRowIsNullValue.Count == Row)
				{
					Isnull = new CBoolField();
					sValue = new CStringField();
					AutoTruncateLength = new CIntField();

					// Isnull immer zuerst hinzufügen
					oColumnData.arrRowIsNullValue.Add(Isnull);
					// danach den wert
					oColumnData.arrRowString.Add(sValue);
					// danach dem Autotruncate
					oColumnData.arrRowTruncateLengthOrMilliSeconds.Add(AutoTruncateLength);
				}
				else
				{
					// Overwriting an existing row reads it from the same index in the value list.
					// If this column was first filled with another type, that list may be shorter,
					// and the indexer then fails even though the row count check passed.
					Isnull = oColumnData.arrRowIsNullValue[Row];
					sValue = oColumnData.arrRowString[Row];
					AutoTruncateLength = oColumnData.arrRowTruncateLengthOrMilliSeconds[Row];
				}

				// The truncate slot is reset on every call, so overwriting a row with this
				// overload removes a length set earlier by the truncating overload.
				AutoTruncateLength.Value = 0;

				if (Value == null)
				{
					Isnull.Value = true;
				}
				else
				{
					Isnull.Value = false;
					sValue.Value = Value;
				}
			}

			/// <summary>
			/// Fügt einen Stringparameter hinzu, der auf die gewünschte Maximallänge konvertiert wird.<br/>
			/// Vorsicht: "Short Strings are Converted to long strings by paddding then with a space"
			/// </summary>
			public void SetParameter_String(Int32 Row, Int32 Column, string Value, Int32 AutoTruncateLength, string ParameterName = "")
			{
				mlt.ColumnData oColumnData = CreateColumn(Column);
				oColumnData.eColumnType = mlt.EColumnType.ctString;
				oColumnData.sColumnOrParameterName = ParameterName;

				if (oColumnData.arrRowIsNullValue.Count < Row)
				{
					throw (new IndexOutOfRangeException());
				}

				CBoolField Isnull;
				CStringField sValue;
				CIntField AutoTruncateLength2;

				if (oColumnData.arrRowIsNullValue.Count == Row)
				{
					Isnull = new CBoolField();
					sValue = new CStringField();
					AutoTruncateLength2 = new CIntField();

					// Isnull immer zuerst hinzufügen
					oColumnData.arrRowIsNullValue.Add(Isnull);
					// danach den wert
					oColumnData.arrRowString.Add(sValue);
					// danach dem Autotruncate
					oColumnData.arrRowTruncateLengthOrMilliSeconds.Add(AutoTruncateLength2);
				}
				else
				{
					Isnull = oColumnData.arrRowIsNullValue[Row];
					sValue = oColumnData.arrRowString[Row];
					AutoTruncateLength2 = oColumnData.arrRowTruncateLengthOrMilliSeconds[Row];
				}

				// Unlike the overload without a length, this one stores the given truncate length
				// only when the value is not null.
				if (Value == null)
				{
					Isnull.Value = true;
					AutoTruncateLength2.Value = 0;
				}
				else
				{
					Isnull.Value = false;
					sValue.Value = Value;
					AutoTruncateLength2.Value = AutoTruncateLength;
				}
			}
			#endregion
			#region SetParameter_Binary
			/// <summary>
			/// Fügt einen Binaryparameter hinzu
			/// </summary>
			public void SetParameter_Binary(Int32 Row, Int32 Column, byte[] Value, Int32 Offset, Int32 Length, string ParameterName = "")
			{
				mlt.ColumnData oColumnData = CreateColumn(Column);
				oColumnData.eColumnType = mlt.EColumnType.ctBinary;
				oColumnData.sColumnOrParameterName = ParameterName;

				if (oColumnData.arrRowIsNullValue.Count < Row)
				{
					throw (new IndexOutOfRangeException());
				}

				CBoolField Isnull;
				CBinaryField Value2;
				CIntField AutoTruncateLength;

				if (oColumnData.arrRowIsNullValue.Count == Row)
				{
					Isnull = new CBoolField();
					Value2 = new CBinaryField();
					AutoTruncateLength = new CIntField();

					// Isnull immer zuerst hinzufügen
					oColumnData.arrRowIsNullValue.Add(Isnull);
					// danach den wert
					oColumnData.arrRowBinary.Add(Value2);
					// danach dem Autotruncate
					oColumnData.arrRowTruncateLengthOrMilliSeconds.Add(AutoTruncateLength);
				}
				else
				{
					Isnull = oColumnData.arrRowIsNullValue[Row];
					Value2 = oColumnData.arrRowBinary[Row];
					AutoTruncateLength = oColumnData.arrRowTruncateLengthOrMilliSeconds[Row];
				}

				AutoTruncateLength.Value = 0;
				if (Value == null)
				{
					Isnull.Value = true;
					// A null binary value still gets a one-byte placeholder, and Isnull marks it
					// as null. The Query variant leaves the value unset instead.
					Value2.Value = new byte[1];
				}
				else
				{
					Isnull.Value = false;

					// The same rule as in the Query variant applies here. Only a whole array is
					// stored by reference, and Length is a count of bytes, so Offset 2 with
					// Length 5 copies 5 bytes.
					if ((Length == Value.Length) && (Offset == 0))
					{
						Value2.Value = Value;
					}
					else
					{
						byte[] Temp = new byte[Length];
						System.Array.Copy(Value, Offset, Temp, 0, Length);
						Value2.Value = Temp;
					}
				}
			}

			/// <summary>
			/// Fügt einen Binaryparameter hinzu
			/// </summary>
			public void SetParameter_Binary(Int32 Row, Int32 Column, byte[] Value, string ParameterName = "")
			{
				if (Value == null)
				{
					SetParameter_Binary(Row, Column, Value, 0, 0, ParameterName);
				}
				else
				{
					SetParameter_Binary(Row, Column, Value, 0, Value.Length, ParameterName);
				}
			}
			#endregion
			#region SetParameter_Date
			/// <summary>
			/// Fügt einen Datumsparameter hinzu
			/// </summary>
			public void SetParameter_Date(Int32 Row, Int32 Column, DateTime? Value, string ParameterName = "")
			{
				mlt.ColumnData oColumnData = CreateColumn(Column);
				oColumnData.eColumnType = mlt.EColumnType.ctDate;
				oColumnData.sColumnOrParameterName = ParameterName;

				if (oColumnData.arrRowIsNullValue.Count < Row)
				{
					throw (new IndexOutOfRangeException());
				}

				CBoolField Isnull;
				CDateField Value2;
				CIntField AutoTruncateLength;

				if (oColumnData.arrRowIsNullValue.Count == Row)
				{
					Isnull = new CBoolField();
					Value2 = new CDateField();
					AutoTruncateLength = new CIntField();

					oColumnData.arrRowIsNullValue.Add(Isnull);
					oColumnData.arrRowDate.Add(Value2);
					oColumnData.arrRowTruncateLengthOrMilliSeconds.Add(AutoTruncateLength);
				}
				else
				{
					Isnull = oColumnData.arrRowIsNullValue[Row];
					Value2 = oColumnData.arrRowDate[Row];
					AutoTruncateLength = oColumnData.arrRowTruncateLengthOrMilliSeconds[Row];
				}

				AutoTruncateLength.Value = 0;

				if (!Value.HasValue)
				{
					// A null value only sets the flag. When an existing row is overwritten, the
					// old date stays in the field and only Isnull hides it.
					Isnull.Value = true;
				}
				else
				{
					Isnull.Value = false;

					Value2.Day = Value.Value.Day;
					Value2.Month = Value.Value.Month;
					Value2.Year = Value.Value.Year;
				}
			}
			#endregion
			#region SetParameter_Time
			/// <summary>
			/// Fügt einen Datumsparameter hinzu
			/// </summary>
			public void SetParameter_Time(Int32 Row, Int32 Column, DateTime? Value, string ParameterName = "")
			{
				mlt.ColumnData oColumnData = CreateColumn(Column);
				oColumnData.eColumnType = mlt.EColumnType.ctTime;
				oColumnData.sColumnOrParameterName = ParameterName;

				if (oColumnData.arrRowIsNullValue.Count < Row)
				{
					throw (new IndexOutOfRangeException());
				}

				CBoolField Isnull;
				CDateTimeField Value2;
				CIntField AutoTruncateLength;

				if (oColumnData.arrRowIsNullValue.Count == Row)
				{
					Isnull = new CBoolField();
					Value2 = new CDateTimeField();
					AutoTruncateLength = new CIntField();

					// Isnull immer zuerst hinzufügen
					oColumnData.arrRowIsNullValue.Add(Isnull);
					// danach den wert
					oColumnData.arrRowDateTime.Add(Value2);
					// danach dem Autotruncate
					oColumnData.arrRowTruncateLengthOrMilliSeconds.Add(AutoTruncateLength);
				}
				else
				{
					Isnull = oColumnData.arrRowIsNullValue[Row];
					Value2 = oColumnData.arrRowDateTime[Row];
					AutoTruncateLength = oColumnData.arrRowTruncateLengthOrMilliSeconds[Row];
				}

				AutoTruncateLength.Value = 0;

				if (!Value.HasValue)
				{
					Isnull.Value = true;
				}
				else
				{
					Isnull.Value = false;

					Value2.Hour = Value.Value.Hour;
					Value2.Minute = Value.Value.Minute;
					Value2.Second = Value.Value.Second;
				}
			}
			#endregion
			#region SetParameter_CurrentTimeStamp
			/// <summary>
			/// Aktuellen Lokalen Timestamp an eine NonQuery anhängen
			/// </summary>
			public void SetParameter_CurrentTimeStamp(Int32 Row, Int32 Column, string sParameterName = "")
			{
				SetParameter_Timestamp(Row, Column, DateTime.Now, sParameterName);
			}
			#endregion
			#region SetParameter_Current_UTC_TimeStamp
			/// <summary>
			/// Aktuellen Universalzeittimestamp (UTC) and dei NonQuery anhängen
			/// </summary>
			public void SetParameter_Current_UTC_TimeStamp(Int32 Row, Int32 Column, string sParameterName = "")
			{
				SetParameter_Timestamp(Row, Column, DateTime.UtcNow, sParameterName);
			}
			#endregion
			#region SetParameter_Timestamp
			/// <summary>
			/// Fügt einen Datumsparameter hinzu
			/// </summary>
			public void SetParameter_Timestamp(Int32 Row, Int32 Column, DateTime? Value, string ParameterName = "")
			{
				mlt.ColumnData oColumnData = CreateColumn(Column);
				oColumnData.eColumnType = mlt.EColumnType.ctTimestamp;
				oColumnData.sColumnOrParameterName = ParameterName;

				if (oColumnData.arrRowIsNullValue.Count < Row)
				{
					throw (new IndexOutOfRangeException());
				}

				CBoolField Isnull;
				CDateTimeField Value2;
				CIntField AutoTruncateLength;

				if (oColumnData.arrRowIsNullValue.Count == Row)
				{
					Isnull = new CBoolField();
					Value2 = new CDateTimeField();
					AutoTruncateLength = new CIntField();

					// Isnull immer zuerst hinzufügen
					oColumnData.arrRowIsNullValue.Add(Isnull);
					// danach den wert
					oColumnData.arrRowDateTime.Add(Value2);
					// danach dem Autotruncate
					oColumnData.arrRowTruncateLengthOrMilliSeconds.Add(AutoTruncateLength);
				}
				else
				{
					Isnull = oColumnData.arrRowIsNullValue[Row];
					Value2 = oColumnData.arrRowDateTime[Row];
					AutoTruncateLength = oColumnData.arrRowTruncateLengthOrMilliSeconds[Row];
				}

				AutoTruncateLength.Value = 0;

				if (!Value.HasValue)
				{
					Isnull.Value = true;
				}
				else
				{
					Isnull.Value = false;

					Value2.Year = Value.Value.Year;
					Value2.Month = Value.Value.Month;
					Value2.Day = Value.Value.Day;

					Value2.Hour = Value.Value.Hour;
					Value2.Minute = Value.Value.Minute;
					Value2.Second = Value.Value.Second;

					// The milliseconds are kept in the truncate slot, as in the Query variant. The
					// reset to 0 above covers the null case.
					AutoTruncateLength.Value = Value.Value.Millisecond;
				}
			}
			#endregion
			#region SetParameter_TinyInt
			/// <summary>
			/// Fügt einen Integer Parameter hinzu
			/// </summary>
			public void SetParameter_TinyInt(Int32 Row, Int32 Column, byte? Value, string ParameterName = "")
			{
				mlt.ColumnData oColumnData = CreateColumn(Column);
				oColumnData.eColumnType = mlt.EColumnType.ctTinyInt;
				oColumnData.sColumnOrParameterName = ParameterName;

				if (oColumnData.arrRowIsNullValue.Count < Row)
				{
					throw (new IndexOutOfRangeException());
				}

				CBoolField Isnull;
				CInt64Field Value2;
				CIntField AutoTruncateLength;

				if (oColumnData.arrRowIsNullValue.Count == Row)
				{
					Isnull = new CBoolField();
					Value2 = new CInt64Field();
					AutoTruncateLength = new CIntField();

					// Isnull immer zuerst hinzufügen
					oColumnData.arrRowIsNullValue.Add(Isnull);
					// danach den wert
					oColumnData.arrRowBigInt.Add(Value2);
					// danach dem Autotruncate
					oColumnData.arrRowTruncateLengthOrMilliSeconds.Add(AutoTruncateLength);
				}
				else
				{
					Isnull = oColumnData.arrRowIsNullValue[Row];
					Value2 = oColumnData.arrRowBigInt[Row];
					AutoTruncateLength = oColumnData.arrRowTruncateLengthOrMilliSeconds[Row];
				}

				AutoTruncateLength.Value = 0;

				if (!Value.HasValue)
				{
					Isnull.Value = true;
				}
				else
				{
					Isnull.Value = false;

					// The byte is widened to Int64. ctTinyInt tells the receiver which width the
					// value has.
					Value2.Value = Convert.ToInt64(Value);
				}
			}
			#endregion
			#region SetParameter_SmallInt
			/// <summary>
			/// Fügt einen Integer Parameter hinzu
			/// </summary>
			public void SetParameter_SmallInt(Int32 Row, Int32 Column, short? Value, string ParameterName = "")
			{
				mlt.ColumnData oColumnData = CreateColumn(Column);
				oColumnData.eColumnType = mlt.EColumnType.ctSmallInt;
				oColumnData.sColumnOrParameterName = ParameterName;

				if (oColumnData.arrRowIsNullValue.Count < Row)
				{
					throw (new IndexOutOfRangeException());
				}

				CBoolField Isnull;
				CInt64Field Value2;
				CIntField AutoTruncateLength;

				if (oColumnData.arrRowIsNullValue.Count == Row)
				{
					Isnull = new CBoolField();
					Value2 = new CInt64Field();
					AutoTruncateLength = new CIntField();

					// Isnull immer zuerst hinzufügen
					oColumnData.arrRowIsNullValue.Add(Isnull);
					// danach den wert
					oColumnData.arrRowBigInt.Add(Value2);
					// danach dem Autotruncate
					oColumnData.arrRowTruncateLengthOrMilliSeconds.Add(AutoTruncateLength);
				}
				else
				{
					Isnull = oColumnData.arrRowIsNullValue[Row];
					Value2 = oColumnData.arrRowBigInt[Row];
					AutoTruncateLength = oColumnData.arrRowTruncateLengthOrMilliSeconds[Row];
				}

				AutoTruncateLength.Value = 0;

				if (!Value.HasValue)
				{
					Isnull.Value = true;
				}
				else
				{
					Isnull.Value = false;

					Value2.Value = Convert.ToInt64(Value);
				}
			}
			#endregion
			#region SetParameter_Int
			/// <summary>
			/// Fügt einen Integer Parameter hinzu
			/// </summary>
			public void SetParameter_Int(Int32 Row, Int32 Column, int? Value, string ParameterName = "")
			{
				mlt.ColumnData oColumnData = CreateColumn(Column);
				oColumnData.eColumnType = mlt.EColumnType.ctInt;
				oColumnData.sColumnOrParameterName = ParameterName;

				if (oColumnData.arrRowIsNullValue.Count < Row)
				{
					throw (new IndexOutOfRangeException());
				}

				CBoolField Isnull;
				CInt64Field Value2;
				CIntField AutoTruncateLength;

				if (oColumnData.arrRowIsNullValue.Count == Row)
				{
					Isnull = new CBoolField();
					Value2 = new CInt64Field();
					AutoTruncateLength = new CIntField();

					// Isnull immer zuerst hinzufügen
					oColumnData.arrRowIsNullValue.Add(Isnull);
					// danach den wert
					oColumnData.arrRowBigInt.Add(Value2);
					// danach dem Autotruncate
					oColumnData.arrRowTruncateLengthOrMilliSeconds.Add(AutoTruncateLength);
				}
				else
				{
					Isnull = oColumnData.arrRowIsNullValue[Row];
					Value2 = oColumnData.arrRowBigInt[Row];
					AutoTruncateLength = oColumnData.arrRowTruncateLengthOrMilliSeconds[Row];
				}

				AutoTruncateLength.Value = 0;

				if (!Value.HasValue)
				{
					Isnull.Value = true;
				}
				else
				{
					Isnull.Value = false;

					Value2.Value = Convert.ToInt64(Value);
				}
			}
			#endregion
			#region SetParameter_BigInt
			/// <summary>
			/// Fügt einen Long (BigInt) Parameter hinzu
			/// </summary>
			public void SetParameter_BigInt(Int32 Row, Int32 Column, long? Value, string ParameterName = "")
			{
				mlt.ColumnData oColumnData = CreateColumn(Column);
				oColumnData.eColumnType = mlt.EColumnType.ctBigInt;
				oColumnData.sColumnOrParameterName = ParameterName;

				if (oColumnData.arrRowIsNullValue.Count < Row)
				{
					throw (new IndexOutOfRangeException());
				}

				CBoolField Isnull;
				CInt64Field Value2;
				CIntField AutoTruncateLength;

				if (oColumnData.arrRowIsNullValue.Count == Row)
				{
					Isnull = new CBoolField();
					Value2 = new CInt64Field();
					AutoTruncateLength = new CIntField();

					// Isnull immer zuerst hinzufügen
					oColumnData.arrRowIsNullValue.Add(Isnull);
					// danach den wert
					oColumnData.arrRowBigInt.Add(Value2);
					// danach dem Autotruncate
					oColumnData.arrRowTruncateLengthOrMilliSeconds.Add(AutoTruncateLength);
				}
				else
				{
					Isnull = oColumnData.arrRowIsNullValue[Row];
					Value2 = oColumnData.arrRowBigInt[Row];
					AutoTruncateLength = oColumnData.arrRowTruncateLengthOrMilliSeconds[Row];
				}

				AutoTruncateLength.Value = 0;

				if (!Value.HasValue)
				{
					Isnull.Value = true;
				}
				else
				{
					Isnull.Value = false;

					Value2.Value = Value.Value;
				}
			}
			#endregion
			#region SetParameter_Double
			/// <summary>
			/// Fügt einen Float (Double) Parameter hinzu
			/// </summary>
			public void SetParameter_Double(Int32 Row, Int32 Column, double? Value, string ParameterName = "")
			{
				mlt.ColumnData oColumnData = CreateColumn(Column);
				oColumnData.eColumnType = mlt.EColumnType.ctDouble;
				oColumnData.sColumnOrParameterName = ParameterName;

				if (oColumnData.arrRowIsNullValue.Count < Row)
				{
					throw (new IndexOutOfRangeException());
				}

				CBoolField Isnull;
				CDecimalField Value2;
				CIntField AutoTruncateLength;

				if (oColumnData.arrRowIsNullValue.Count == Row)
				{
					Isnull = new CBoolField();
					Value2 = new CDecimalField();
					AutoTruncateLength = new CIntField();

					// Isnull immer zuerst hinzufügen
					oColumnData.arrRowIsNullValue.Add(Isnull);
					// danach den wert
					oColumnData.arrRowDecimal.Add(Value2);
					// danach dem Autotruncate
					oColumnData.arrRowTruncateLengthOrMilliSeconds.Add(AutoTruncateLength);
				}
				else
				{
					Isnull = oColumnData.arrRowIsNullValue[Row];
					Value2 = oColumnData.arrRowDecimal[Row];
					AutoTruncateLength = oColumnData.arrRowTruncateLengthOrMilliSeconds[Row];
				}

				AutoTruncateLength.Value = 0;

				if (!Value.HasValue)
				{
					Isnull.Value = true;
				}
				else
				{
					Isnull.Value = false;

					// Convert.ToDecimal throws OverflowException for NaN, Infinity or values
					// outside the decimal range, and it rounds the value to about 15 significant
					// digits.
					Value2.Value = Convert.ToDecimal(Value);
				}
			}
			#endregion
			#region SetParameter_Decimal
			/// <summary>
			/// Fügt einen Decimal Parameter hinzu
			/// </summary>
			public void SetParameter_Decimal(Int32 Row, Int32 Column, decimal? Value, string ParameterName = "")
			{
				mlt.ColumnData oColumnData = CreateColumn(Column);
				oColumnData.eColumnType = mlt.EColumnType.ctDecimal;
				oColumnData.sColumnOrParameterName = ParameterName;

				if (oColumnData.arrRowIsNullValue.Count < Row)
				{
					throw (new IndexOutOfRangeException());
				}

				CBoolField Isnull;
				CDecimalField Value2;
				CIntField AutoTruncateLength;

				if (oColumnData.arrRowIsNullValue.Count == Row)
				{
					Isnull = new CBoolField();
					Value2 = new CDecimalField();
					AutoTruncateLength = new CIntField();

					// Isnull immer zuerst hinzufügen
					oColumnData.arrRowIsNullValue.Add(Isnull);
					// danach den wert
					oColumnData.arrRowDecimal.Add(Value2);
					// danach dem Autotruncate
					oColumnData.arrRowTruncateLengthOrMilliSeconds.Add(AutoTruncateLength);
				}
				else
				{
					Isnull = oColumnData.arrRowIsNullValue[Row];
					Value2 = oColumnData.arrRowDecimal[Row];
					AutoTruncateLength = oColumnData.arrRowTruncateLengthOrMilliSeconds[Row];
				}

				AutoTruncateLength.Value = 0;

				if (!Value.HasValue)
				{
					Isnull.Value = true;
				}
				else
				{
					Isnull.Value = false;

					Value2.Value = Value.Value;
				}
			}
			#endregion
			/// <summary>
			/// Returns the column at the given index, creating it when the index equals the current
			/// count. Columns can only be appended one at a time: an index beyond the count throws
			/// IndexOutOfRangeException, so column 2 cannot be set before columns 0 and 1 exist.
			/// </summary>
			private mlt.ColumnData CreateColumn(int Column)
			{
				if (_nonQuery.arrParameterTable.Count < Column)
				{
					throw (new IndexOutOfRangeException());
				}
				if (_nonQuery.arrParameterTable.Count == Column)
				{
					mlt.ColumnData arrLeft = new mlt.ColumnData();
					arrLeft.Present = true;

					_nonQuery.arrParameterTable.Add(arrLeft);
					return (arrLeft);
				}
				return (_nonQuery.arrParameterTable[Column]);
			}

			/// <summary>
			/// Each NonQuery wrapper owns its own inner NonQuery object. The shared instance only
			/// holds a reference to it in ieTransaction, so parameters set here still reach the
			/// message after the constructor returns.
			/// </summary>
			mlt.NonQuery _nonQuery = new mlt.NonQuery();
		}
		#endregion                                                                                                           
		#region Send                                                                                                         
		/// <summary>
		/// Sendet die DatabaseMessage über MSMQ an den DatabaseService
		/// </summary>
		public void Send(string sMQDestination, string sDescription = "DatabaseMessage", bool bTraceMessage = true)
		{
			// Function entry is traced, and the using block closes that trace scope when Send
			// returns.
			using (CLogTrace.FwFunctionEntry(Activity.MsMQ, null))
			{
				cynotor.ng.logtrace.FwTraceFunctionParameter(Activity.MsMQ, "MQ-Destination", sMQDestination);

				String sMessageLabel = String.Format("{0}[{1}] @ {2} ({3})", cynotor.ng.ApplicationName, cynotor.ng.ApplicationInstance, Environment.MachineName, sDescription);
				// This sends the shared instance, so everything built since the last
				// DatabaseMessage constructor goes out. Sending does not clear the instance, so
				// the next message is only reset when a new DatabaseMessage is constructed.
				cynotor.ng.msmq.Send(sMQDestination, PrivateDatabaseMessage.Instance, sMessageLabel, bTraceMessage);
			}
		}
		#endregion                                                                                                           

	}
}
