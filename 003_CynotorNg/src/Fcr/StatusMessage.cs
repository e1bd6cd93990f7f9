/*
 * Holds one status record: header values such as error type, error, instance, the concerning host,
 * process and instance, and a cache flag, plus an ordered list of typed fields. Each field is an
 * int, enum or string value, optionally marked as a key, and can be built only through the Create
 * factories of the nested classes. AddField and AddKeyField reject a second field with a name that
 * is already present. Clone rebuilds a message by adding each field again through those same
 * methods, so the copy gets its own list and its own Field objects. FcrControl.Send clones every
 * message before it filters and sends it.
 */
using System.Collections.Generic;
using Cynotor.Ng;
using Cynotor.Ng.LogTrace;

namespace Cynotor.Ng.Fcr
{
	/// <summary>
	/// Class to add messages that a colsink has to store in the LSR/FCR Db
	/// </summary>
	public class StatusMessage
	{
		private StatusInterfaceData.EErrorType _errorType;
		private StatusInterfaceData.EError _error;
		private int _instance;
		private string _concerningHostname;
		private StatusInterfaceData.EProcess _concerningProcess;
		private int _concerningInstance;
		private bool _ignoreCache;
		
		#region Inner classes

		/// <summary>
		/// Base type for one named value. Name and Key can be set only in the constructor, and
		/// Value only by subclasses, so a field cannot be changed from outside except through a
		/// subclass's typed setter.
		/// </summary>
		public class Field
		{
			private StatusInterfaceData.EField _name;
			private object _value;
			private bool _key;

		    public StatusInterfaceData.EField Name
		    {
		        get { return _name; }
                private set { _name = value; }
		    }

			public object Value
			{
                get { return _value; }
			    protected set { _value = value; }
			}

			public bool Key
			{
                get { return _key; }
			    private set { _key = value; }
			}

			protected Field(StatusInterfaceData.EField field, object value) : this(field, value, false)
			{
			}

			protected Field(StatusInterfaceData.EField field, object value, bool key)
			{
				Name = field;
			    // A null value is stored as the text "(null)", so a StringField created with null
			    // returns "(null)" from StringValue instead of null.
			    if (value == null) { Value = "(null)";}
				else{Value = value;}
				Key = key;
			}

		    public override string ToString()
		    {
		        // Gives text such as "Name=X, Value=5, Key=True"; StatusMessage.ToString joins
		        // these strings for all its fields.
		        return string.Format("Name={0}, Value={1}, Key={2}", _name, _value, _key);
		    }
		}

		/// <summary>
		/// Its constructors are private, so instances come only from Create; the two-argument
		/// Create sets key to false.
		/// </summary>
		public class IntField : Field
		{
			public int IntValue
			{
                get { return (int)Value; }
                set{Value = value;}
			}

			private IntField(StatusInterfaceData.EField field, int value)
				:
				base(field, value)
			{
			}

			private IntField(StatusInterfaceData.EField field, int value, bool key)
				:
				base(field, value, key)
			{
			}

			public static IntField Create(StatusInterfaceData.EField field, int value)
			{
				return Create(field, value, false);
			}

			public static IntField Create(StatusInterfaceData.EField field, int value, bool key)
			{
				return new IntField(field, value, key);
			}
		}

		/// <summary>
		/// Built only through Create, in the same way as IntField; EnumValue casts the stored
		/// object back to the enum type.
		/// </summary>
		public class EnumField : Field
		{
			public StatusInterfaceData.EValue EnumValue
			{
                get { return (StatusInterfaceData.EValue)Value; }
                set { Value = value; }
			}

			private EnumField(StatusInterfaceData.EField field, StatusInterfaceData.EValue value)
				:
				base(field, value)
			{
			}

			private EnumField(StatusInterfaceData.EField field, StatusInterfaceData.EValue value, bool key)
				:
				base(field, value, key)
			{
			}

			public static EnumField Create(StatusInterfaceData.EField field, StatusInterfaceData.EValue value)
			{
				return Create(field, value, false);
			}

			public static EnumField Create(StatusInterfaceData.EField field, StatusInterfaceData.EValue value, bool key)
			{
				return new EnumField(field, value, key);
			}
		}

		public class StringField : Field
		{
			public string StringValue
			{
                // Caps the text at 1749 characters both when it is read and when it is written.
                // Values stored through Create are kept whole, so a 2000-character string is
                // stored in full, but StringValue returns only its first 1749 characters.
                get { return ((string)Value).Length <= 1749 ? (string)Value : ((string)Value).Substring(0, 1749); }
                set { Value = value.Length <= 1749 ? value : value.Substring(0, 1749); }
			}

			private StringField(StatusInterfaceData.EField field, string value)
				:
				base(field, value)
			{
			}

			private StringField(StatusInterfaceData.EField field, string value, bool key)
				:
				base(field, value, key)
			{
			}

			public static StringField Create(StatusInterfaceData.EField field, string value)
			{
				return Create(field, value, false);
			}

			public static StringField Create(StatusInterfaceData.EField field, string value, bool key)
			{
				return new StringField(field, value, key);
			}
		}
		#endregion

		/// <summary>
		/// Keeps fields in the order they were added; AddField keeps the names unique.
		/// </summary>
		private List<Field> fields = new List<Field>();

		public override string ToString()
		{
			string result = "";

            // A separator is added only once result already has text, so the first field has no
            // leading ", ". With two fields the result is "Name=A, ..., Key=False, Name=B, ...".
            foreach (Field field in fields)
            {
                if(result != string.Empty)
                {
                    result += ", ";
                }
                result += field.ToString();
            }

            return string.Format("ErrorType={0}, Error={1}, Instance={2}, ConcerningHostName={3}, ConcerningProcess={4}, ConcerningInstance={5}, IgnoreCache={6}, Fields=({7})",
            _errorType, _error, _instance, _concerningHostname, _concerningProcess, _concerningInstance , _ignoreCache, result);
		}

		/// <summary>
		/// Sets the defaults: the instance comes from the running application, the concerning host
		/// is empty, the concerning instance is -1, and the cache is not ignored. Process is left
		/// unset, so it follows FcrControl's process.
		/// </summary>
		public StatusMessage(StatusInterfaceData.EErrorType errorType, StatusInterfaceData.EError error)
		{
			ErrorType = errorType;
			Error = error;
			Instance = cynotor.ng.ApplicationInstanceNumber;
			ConcerningHostname = "";
			ConcerningProcess = StatusInterfaceData.EProcess.eProcess;
			ConcerningInstance = -1;
			IgnoreCache = false;
		}
		
		/// <summary>
		/// Used only by Clone, which fills in every backing field itself.
		/// </summary>
		private StatusMessage(){}

		/// <summary>
		/// Copies the backing fields directly, including _processSet, so a copy of a message whose
		/// Process was never set still falls back to FcrControl's value. Each field is added again
		/// with its own key flag; a Field subclass other than the three nested ones is not copied.
		/// </summary>
		public StatusMessage Clone()
		{	
			StatusMessage retVal = new StatusMessage();

			retVal._errorType = this._errorType;
			retVal._error = this._error;
			retVal._instance = this._instance;
			retVal._concerningHostname = this._concerningHostname;
			retVal._concerningProcess = this._concerningProcess;
			retVal._concerningInstance = this._concerningInstance;
			retVal._ignoreCache = this._ignoreCache;
			retVal._processSet = this._processSet;
			retVal._process = this._process;

            foreach (Field field in fields)
            {
                if (field is IntField)
                {
                    if (field.Key)
                        retVal.AddKeyField(field.Name, ((IntField)field).IntValue);
                    else
                        retVal.AddField(field.Name, ((IntField)field).IntValue);
                }
                else if (field is EnumField)
                {
                    if (field.Key)
                        retVal.AddKeyField(field.Name, ((EnumField)field).EnumValue);
                    else
                        retVal.AddField(field.Name, ((EnumField)field).EnumValue);
                }
                else if (field is StringField)
                {
                    // Reads Value rather than StringValue, so the 1749-character cap is not
                    // applied here and a long string is copied whole.
                    if (field.Key)
                        retVal.AddKeyField(field.Name, (string)field.Value);
                    else
                        retVal.AddField(field.Name, (string)field.Value);
                }
            }
			return retVal;

		}

		/// <summary>
		/// Tells "never set" apart from being set explicitly to the enum's default value.
		/// </summary>
		private bool _processSet = false;
		private StatusInterfaceData.EProcess _process;

		public StatusInterfaceData.EProcess Process
		{
			get
			{
				// Until the setter has been called, the value comes from the FcrControl singleton,
				// so it reflects the process FcrControl resolved in Init.
				if (_processSet == false)
					return FcrControl.Instance.GetProcess;
				return this._process;
			}
			set
			{
				this._process = value;
				this._processSet = true;
			}
		}

		public StatusInterfaceData.EErrorType ErrorType
		{
			get
			{
				return _errorType;
			}
			set
			{
				_errorType = value;
			}
		}

		public StatusInterfaceData.EError Error
		{
			get
			{
				return _error;
			}
			set
			{
				_error = value;
			}
		}

        public Field[] Fields
        {
            // Returns a new array on each call, so changing the array does not change the message,
            // but the Field objects inside are shared with it.
            get { return fields.ToArray(); }
        }

		public int Instance
		{
			get
			{
				return _instance;
			}
			set
			{
				_instance = value;
			}
		}

		public string ConcerningHostname
		{
			get
			{
				return _concerningHostname;
			}
			set
			{
				_concerningHostname = value;
			}
		}

		public StatusInterfaceData.EProcess ConcerningProcess
		{
			get
			{
				return _concerningProcess;
			}
			set
			{
				_concerningProcess = value;
			}
		}

		public int ConcerningInstance
		{
			get
			{
				return _concerningInstance;
			}
			set
			{
				_concerningInstance = value;
			}
		}

		public bool IgnoreCache
		{
			get
			{
				return _ignoreCache;
			}
			set
			{
				_ignoreCache = value;
			}
		}

		public void AddField(StatusInterfaceData.EField field, int value)
		{
			AddField(IntField.Create(field, value));
		}

		public void AddField(StatusInterfaceData.EField field, StatusInterfaceData.EValue value)
		{
			AddField(EnumField.Create(field, value));
		}

		public void AddField(StatusInterfaceData.EField field, string value)
		{
			AddField(StringField.Create(field, value));
		}

		public void AddKeyField(StatusInterfaceData.EField field, int value)
		{
			AddField(IntField.Create(field, value, true));
		}

		public void AddKeyField(StatusInterfaceData.EField field, StatusInterfaceData.EValue value)
		{
			AddField(EnumField.Create(field, value, true));
		}

		public void AddKeyField(StatusInterfaceData.EField field, string value)
		{
			AddField(StringField.Create(field, value, true));
		}

		/// <summary>
		/// Names are compared regardless of the field's type or key flag, and the first field added
		/// keeps its place. For example, AddField(X, 1) followed by AddKeyField(X, "a") keeps the
		/// int 1, logs the attempt and returns without throwing.
		/// </summary>
		public void AddField(Field field)
		{
            // We add some extra code here to warn if we add a field with a name that has been added before!!
            // This is a programming error.
            if(fields.Exists(x => x.Name == field.Name) == true)
            {
                // In the format string, the doubled braces produce literal braces, so the name and
                // value appear inside "{" and "}" in the log.
                cynotor.ng.logtrace.Log("<<PROGRAM LOGIC ERROR!!>> An attempt was made to add a (key)field with name {{{0}}} and value {{{1}}} that already exist, (key)field is not added", field.Name, field.Value);
                return;
            }
			fields.Add(field);
		}

		//Change a field that was already added
		public void ChangeKeyField(StatusInterfaceData.EField field, string value)
		{
            Field findField = fields.Find(delegate(Field checkField) { return (checkField.Name == field); });
            if (findField != null)
			{
				fields.Remove(findField);
			}
			AddKeyField(field, value);
		}
	}
}
