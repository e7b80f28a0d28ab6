using System;
using System.Data;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// A reader that owns the command it came from: disposing the reader disposes the command.
    /// </summary>
    public class MySqlDataReader : IDataReader
    {
        private readonly IDbCommand command;
        private readonly IDataReader reader;

        public MySqlDataReader(IDbCommand command, IDataReader reader)
        {
            this.command = command;
            this.reader = reader;
        }

        public int Depth => this.reader.Depth;
        public int FieldCount => this.reader.FieldCount;
        public bool IsClosed => this.reader.IsClosed;
        public int RecordsAffected => this.reader.RecordsAffected;
        public object this[int i] => this.reader[i];
        public object this[string name] => this.reader[name];

        public void Close() => this.reader.Close();

        public void Dispose()
        {
            this.reader.Dispose();
            this.command?.Dispose();
        }

        public bool GetBoolean(int i) => this.reader.GetBoolean(i);
        public byte GetByte(int i) => this.reader.GetByte(i);
        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferOffset, int length) => this.reader.GetBytes(i, fieldOffset, buffer, bufferOffset, length);
        public char GetChar(int i) => this.reader.GetChar(i);
        public long GetChars(int i, long fieldOffset, char[] buffer, int bufferOffset, int length) => this.reader.GetChars(i, fieldOffset, buffer, bufferOffset, length);
        public IDataReader GetData(int i) => this.reader.GetData(i);
        public string GetDataTypeName(int i) => this.reader.GetDataTypeName(i);
        public DateTime GetDateTime(int i) => this.reader.GetDateTime(i);
        public decimal GetDecimal(int i) => this.reader.GetDecimal(i);
        public double GetDouble(int i) => this.reader.GetDouble(i);
        public Type GetFieldType(int i) => this.reader.GetFieldType(i);
        public float GetFloat(int i) => this.reader.GetFloat(i);
        public Guid GetGuid(int i) => this.reader.GetGuid(i);
        public short GetInt16(int i) => this.reader.GetInt16(i);
        public int GetInt32(int i) => this.reader.GetInt32(i);
        public long GetInt64(int i) => this.reader.GetInt64(i);
        public string GetName(int i) => this.reader.GetName(i);
        public int GetOrdinal(string name) => this.reader.GetOrdinal(name);
        public DataTable GetSchemaTable() => this.reader.GetSchemaTable();
        public string GetString(int i) => this.reader.GetString(i);
        public object GetValue(int i) => this.reader.GetValue(i);
        public int GetValues(object[] values) => this.reader.GetValues(values);
        public bool IsDBNull(int i) => this.reader.IsDBNull(i);
        public bool NextResult() => this.reader.NextResult();
        public bool Read() => this.reader.Read();
    }
}
