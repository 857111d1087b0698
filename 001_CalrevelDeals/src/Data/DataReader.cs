/*
 * Wraps an IDataReader so each typed getter can be called by column name or by ordinal and returns
 * a fallback value instead of failing when the column holds DBNull. Name overloads resolve the
 * ordinal with GetOrdinal and forward to the ordinal overload. Single-argument overloads forward
 * with the type's default fallback, so the null check lives only in the two-argument ordinal
 * versions. Members with no null concern pass straight through, and Close and Dispose close the
 * wrapped reader only when this wrapper owns it.
 */
using System;
using System.Data;

namespace Calrevel.Deals.Data
{
    internal class DataReader : IDataReader
    {
        private IDataReader m_Reader;
        /// <summary>
        /// True when this wrapper is responsible for closing the wrapped reader; false lets a
        /// caller share a reader that it will close itself.
        /// </summary>
        private bool m_Owner;
        /// <summary>
        /// Set by the first Dispose so repeated calls do nothing.
        /// </summary>
        private bool m_IsDisposed;

        /// <summary>
        /// Owner defaults to true, so a wrapper built with one argument closes the reader it was
        /// given.
        /// </summary>
        public DataReader( IDataReader reader, bool owner=true )
        {
            m_Reader = reader;
            m_Owner = owner;
        }

        public object this[string name]
        {
            get { return m_Reader[name]; }
        }

        public object this[int i]
        {
            get { return m_Reader[i]; }
        }

        public object GetValue( string name )
        {
            return GetValue( m_Reader.GetOrdinal( name ), null );
        }

        public object GetValue( string name, object valueIfNull )
        {
            return GetValue( m_Reader.GetOrdinal( name ), valueIfNull );
        }

        public object GetValue( int i )
        {
            return GetValue( i, null );
        }

        /// <summary>
        /// A negative ordinal or a DBNull value yields valueIfNull, so GetValue(i) returns null for
        /// a null column rather than DBNull.Value. Each typed two-argument getter below repeats
        /// this check.
        /// </summary>
        public object GetValue( int i, object valueIfNull )
        {
            if( (i < 0) || m_Reader.IsDBNull( i ) )
            {
                return valueIfNull;
            }

            return m_Reader.GetValue( i );
        }

        /// <summary>
        /// Passed through unchanged, so any DBNull.Value entries are copied into the array exactly
        /// as the wrapped reader supplies them.
        /// </summary>
        public int GetValues( object[] values )
        {
            return m_Reader.GetValues( values );
        }

        /// <summary>
        /// A null flag column reads as false unless a different fallback is passed.
        /// </summary>
        public bool GetBoolean( string name )
        {
            return GetBoolean( m_Reader.GetOrdinal( name ), false );
        }

        public bool GetBoolean( string name, bool valueIfNull )
        {
            return GetBoolean( m_Reader.GetOrdinal( name ), valueIfNull );
        }

        public bool GetBoolean( int i )
        {
            return GetBoolean( i, false );
        }

        public bool GetBoolean( int i, bool valueIfNull )
        {
            if( (i < 0) || m_Reader.IsDBNull( i ) )
            {
                return valueIfNull;
            }

            return m_Reader.GetBoolean( i );
        }

        public byte GetByte( string name )
        {
            return GetByte( m_Reader.GetOrdinal( name ), (byte) 0 );
        }

        public byte GetByte( string name, byte valueIfNull )
        {
            return GetByte( m_Reader.GetOrdinal( name ), valueIfNull );
        }

        public byte GetByte( int i )
        {
            return GetByte( i, (byte) 0 );
        }

        public byte GetByte( int i, byte valueIfNull )
        {
            if( (i < 0) || m_Reader.IsDBNull( i ) )
            {
                return valueIfNull;
            }

            return m_Reader.GetByte( i );
        }

        public long GetBytes( string name, long fieldOffset, byte[] buffer, int bufferOffset, int length )
        {
            return GetBytes( m_Reader.GetOrdinal( name ), fieldOffset, buffer, bufferOffset, length );
        }

        /// <summary>
        /// A null column reports 0 bytes read and leaves the buffer untouched.
        /// </summary>
        public long GetBytes( int i, long fieldOffset, byte[] buffer, int bufferOffset, int length )
        {
            if( (i < 0) || m_Reader.IsDBNull( i ) )
            {
                return 0L;
            }

            return m_Reader.GetBytes( i, fieldOffset, buffer, bufferOffset, length );
        }

        public char GetChar( string name )
        {
            return GetChar( m_Reader.GetOrdinal( name ), '\0' );
        }

        public char GetChar( string name, char valueIfNull )
        {
            return GetChar( m_Reader.GetOrdinal( name ), valueIfNull );
        }

        public char GetChar( int i )
        {
            return GetChar( i, '\0' );
        }

        public char GetChar( int i, char valueIfNull )
        {
            if( (i < 0) || m_Reader.IsDBNull( i ) )
            {
                return valueIfNull;
            }

            return m_Reader.GetChar( i );
        }

        public long GetChars( string name, long fieldOffset, char[] buffer, int bufferOffset, int length )
        {
            return GetChars( m_Reader.GetOrdinal( name ), fieldOffset, buffer, bufferOffset, length );
        }

        /// <summary>
        /// As with GetBytes, a null column returns 0 and writes nothing into the buffer.
        /// </summary>
        public long GetChars( int i, long fieldOffset, char[] buffer, int bufferOffset, int length )
        {
            if( (i < 0) || m_Reader.IsDBNull( i ) )
            {
                return 0L;
            }

            return m_Reader.GetChars( i, fieldOffset, buffer, bufferOffset, length );
        }

        public IDataReader GetData( string name )
        {
            return GetData( m_Reader.GetOrdinal( name ) );
        }

        /// <summary>
        /// No DBNull check is made here; the call goes straight to the wrapped reader.
        /// </summary>
        public IDataReader GetData( int i )
        {
            return m_Reader.GetData( i );
        }

        public string GetDataTypeName( string name )
        {
            return GetDataTypeName( m_Reader.GetOrdinal( name ) );
        }

        public string GetDataTypeName( int i )
        {
            return m_Reader.GetDataTypeName( i );
        }

        /// <summary>
        /// A null date comes back as DateTime.MinValue unless another fallback is given; DealType
        /// uses the two-argument form to supply its own bounds.
        /// </summary>
        public DateTime GetDateTime( string name )
        {
            return GetDateTime( m_Reader.GetOrdinal( name ), DateTime.MinValue );
        }

        public DateTime GetDateTime( string name, DateTime valueIfNull )
        {
            return GetDateTime( m_Reader.GetOrdinal( name ), valueIfNull );
        }

        public DateTime GetDateTime( int i )
        {
            return GetDateTime( i, DateTime.MinValue );
        }

        public DateTime GetDateTime( int i, DateTime valueIfNull )
        {
            if( (i < 0) || m_Reader.IsDBNull( i ) )
            {
                return valueIfNull;
            }

            return m_Reader.GetDateTime( i );
        }

        public decimal GetDecimal( string name )
        {
            return GetDecimal( m_Reader.GetOrdinal( name ), 0M );
        }

        public decimal GetDecimal( string name, decimal valueIfNull )
        {
            return GetDecimal( m_Reader.GetOrdinal( name ), valueIfNull );
        }

        public decimal GetDecimal( int i )
        {
            return GetDecimal( i, 0M );
        }

        public decimal GetDecimal( int i, decimal valueIfNull )
        {
            if( (i < 0) || m_Reader.IsDBNull( i ) )
            {
                return valueIfNull;
            }

            return m_Reader.GetDecimal( i );
        }

        public double GetDouble( string name )
        {
            return GetDouble( m_Reader.GetOrdinal( name ), 0.0 );
        }

        public double GetDouble( string name, double valueIfNull )
        {
            return GetDouble( m_Reader.GetOrdinal( name ), valueIfNull );
        }

        public double GetDouble( int i )
        {
            return GetDouble( i, 0.0 );
        }

        public double GetDouble( int i, double valueIfNull )
        {
            if( (i < 0) || m_Reader.IsDBNull( i ) )
            {
                return valueIfNull;
            }

            return m_Reader.GetDouble( i );
        }

        public Type GetFieldType( string name )
        {
            return GetFieldType( m_Reader.GetOrdinal( name ) );
        }

        public Type GetFieldType( int i )
        {
            return m_Reader.GetFieldType( i );
        }

        public float GetFloat( string name )
        {
            return GetFloat( m_Reader.GetOrdinal( name ), 0.0f );
        }

        public float GetFloat( string name, float valueIfNull )
        {
            return GetFloat( m_Reader.GetOrdinal( name ), valueIfNull );
        }

        public float GetFloat( int i )
        {
            return GetFloat( i, 0.0f );
        }

        public float GetFloat( int i, float valueIfNull )
        {
            if( (i < 0) || m_Reader.IsDBNull( i ) )
            {
                return valueIfNull;
            }

            return m_Reader.GetFloat( i );
        }

        /// <summary>
        /// A null column returns Guid.Empty unless another fallback is given.
        /// </summary>
        public Guid GetGuid( string name )
        {
            return GetGuid( m_Reader.GetOrdinal( name ), Guid.Empty );
        }

        public Guid GetGuid( string name, Guid valueIfNull )
        {
            return GetGuid( m_Reader.GetOrdinal( name ), valueIfNull );
        }

        public Guid GetGuid( int i )
        {
            return GetGuid( i, Guid.Empty );
        }

        public Guid GetGuid( int i, Guid valueIfNull )
        {
            if( (i < 0) || m_Reader.IsDBNull( i ) )
            {
                return valueIfNull;
            }

            return m_Reader.GetGuid( i );
        }

        public short GetInt16( string name )
        {
            return GetInt16( m_Reader.GetOrdinal( name ), (short) 0 );
        }

        public short GetInt16( string name, short valueIfNull )
        {
            return GetInt16( m_Reader.GetOrdinal( name ), valueIfNull );
        }

        public short GetInt16( int i )
        {
            return GetInt16( i, (short) 0 );
        }

        public short GetInt16( int i, short valueIfNull )
        {
            if( (i < 0) || m_Reader.IsDBNull( i ) )
            {
                return valueIfNull;
            }

            return m_Reader.GetInt16( i );
        }

        public int GetInt32( string name )
        {
            return GetInt32( m_Reader.GetOrdinal( name ), 0 );
        }

        public int GetInt32( string name, int valueIfNull )
        {
            return GetInt32( m_Reader.GetOrdinal( name ), valueIfNull );
        }

        public int GetInt32( int i )
        {
            return GetInt32( i, 0 );
        }

        public int GetInt32( int i, int valueIfNull )
        {
            if( (i < 0) || m_Reader.IsDBNull( i ) )
            {
                return valueIfNull;
            }

            return m_Reader.GetInt32( i );
        }

        public long GetInt64( string name )
        {
            return GetInt64( m_Reader.GetOrdinal( name ), 0L );
        }

        public long GetInt64( string name, long valueIfNull )
        {
            return GetInt64( m_Reader.GetOrdinal( name ), valueIfNull );
        }

        public long GetInt64( int i )
        {
            return GetInt64( i, 0L );
        }

        public long GetInt64( int i, long valueIfNull )
        {
            if( (i < 0) || m_Reader.IsDBNull( i ) )
            {
                return valueIfNull;
            }

            return m_Reader.GetInt64( i );
        }

        /// <summary>
        /// A null string column returns string.Empty by default, so callers can call methods on the
        /// result without checking for null; passing null as valueIfNull brings back a null result.
        /// </summary>
        public string GetString( string name )
        {
            return GetString( m_Reader.GetOrdinal( name ), string.Empty );
        }

        public string GetString( string name, string valueIfNull )
        {
            return GetString( m_Reader.GetOrdinal( name ), valueIfNull );
        }

        public string GetString( int i )
        {
            return GetString( i, string.Empty );
        }

        public string GetString( int i, string valueIfNull )
        {
            if( (i < 0) || m_Reader.IsDBNull( i ) )
            {
                return valueIfNull;
            }

            return m_Reader.GetString( i );
        }

        /// <summary>
        /// Unlike the name overload, this does not treat a negative ordinal as null; the ordinal
        /// goes straight to the wrapped reader.
        /// </summary>
        public bool IsDBNull( int i )
        {
            return m_Reader.IsDBNull( i );
        }

        public bool IsDBNull( string name )
        {
            int index = m_Reader.GetOrdinal( name );
            return (index < 0) || m_Reader.IsDBNull( index );
        }

        /// <summary>
        /// Does nothing for a non-owning wrapper. For an owner it closes the wrapped reader and
        /// drops the reference, so later calls through this wrapper can no longer reach the reader.
        /// </summary>
        public void Close()
        {
            if( m_Owner )
            {
                m_Reader.Close();
                m_Reader = null;
            }
        }

        public int Depth
        {
            get { return m_Reader.Depth; }
        }

        public int FieldCount
        {
            get { return m_Reader.FieldCount; }
        }

        public bool IsClosed
        {
            get { return m_Reader.IsClosed; }
        }

        public string GetName( int i )
        {
            return m_Reader.GetName( i );
        }

        public int GetOrdinal( string name )
        {
            return m_Reader.GetOrdinal( name );
        }

        public DataTable GetSchemaTable()
        {
            return m_Reader.GetSchemaTable();
        }

        public bool NextResult()
        {
            return m_Reader.NextResult();
        }

        /// <summary>
        /// Advances the wrapped reader; the getters read the current row, so Read must have
        /// returned true before they are used.
        /// </summary>
        public bool Read()
        {
            return m_Reader.Read();
        }

        public int RecordsAffected
        {
            get { return m_Reader.RecordsAffected; }
        }

        /// <summary>
        /// Runs the close logic once and then suppresses finalization.
        /// </summary>
        public void Dispose()
        {
            Dispose( true );

            GC.SuppressFinalize( this );
        }

        /// <summary>
        /// The flag is set before Close runs, so a second call skips Close even if the first one
        /// threw.
        /// </summary>
        protected void Dispose( bool disposing )
        {
            if( !m_IsDisposed )
            {
                m_IsDisposed = true;

                if( disposing )
                {
                    Close();
                }
            }
        }
    }   //  class DataReader
}   //  namespace Calrevel.Deals.Data
