/*
 * Presents an entity sequence as a forward-only, single-result data reader. The columns are fixed
 * once, and their order sets each field's ordinal. Each Read advances the underlying enumerator,
 * and every getter reflects over the current entity's property for the requested ordinal.
 */
using System.Data;
using System.Reflection;
using GartaRix.Data.Mapping;

namespace GartaRix.Data;

/// <summary>
/// Reads a sequence of entities as rows, one field per mapped column (names from the mapping),
/// for bulk copy.
/// </summary>
public class ObjectDataReader<T> : IDataReader
{
    private readonly IEnumerator<T> _enumerator;
    /// <summary>
    /// Read once per reader, so the ordinals stay stable for the reader's lifetime.
    /// </summary>
    private readonly KeyValuePair<PropertyInfo, string>[] _columns = ClassDescriptor.GetColumns<T>().ToArray();
    private bool _closed;

    public ObjectDataReader(IEnumerable<T> entities)
    {
        // Takes the enumerator up front, so the sequence is walked once and a null sequence fails
        // at construction.
        _enumerator = (entities ?? throw new ArgumentNullException(nameof(entities))).GetEnumerator();
    }

    public int FieldCount => _columns.Length;
    public object this[int i] => GetValue(i);
    public object this[string name] => GetValue(GetOrdinal(name));
    public int Depth => 0;
    public bool IsClosed => _closed;
    public int RecordsAffected => -1;

    /// <summary>
    /// Current is valid only after Read has returned true.
    /// </summary>
    public bool Read() => _enumerator.MoveNext();
    public bool NextResult() => false;
    /// <summary>
    /// Close only sets the flag, while Dispose also releases the enumerator.
    /// </summary>
    public void Close() => _closed = true;
    public void Dispose()
    {
        _enumerator.Dispose();
        _closed = true;
    }

    public string GetName(int i) => _columns[i].Value;
    /// <summary>
    /// The match is exact and case-sensitive. An unknown name gives -1, so the string indexer then
    /// throws IndexOutOfRangeException from the array.
    /// </summary>
    public int GetOrdinal(string name) => Array.FindIndex(_columns, c => c.Value == name);
    /// <summary>
    /// Unwraps Nullable, so an int? property reports Int32.
    /// </summary>
    public Type GetFieldType(int i) => Nullable.GetUnderlyingType(_columns[i].Key.PropertyType) ?? _columns[i].Key.PropertyType;
    public string GetDataTypeName(int i) => GetFieldType(i).Name;

    /// <summary>
    /// A null property value reads as DBNull; an enum reads as its underlying number.
    /// </summary>
    public object GetValue(int i)
    {
        var value = _columns[i].Key.GetValue(_enumerator.Current);
        if (value is Enum)
        {
            // An enum value becomes its underlying number, so a value of 2 in an int-based enum
            // reads as boxed int 2. A null enum? is not an Enum, so it falls through to DBNull.
            return Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()));
        }

        return value ?? DBNull.Value;
    }

    public int GetValues(object[] values)
    {
        // Copies no more than the array holds. With a three-slot array and five columns, it fills
        // three slots and returns 3.
        var count = Math.Min(values.Length, FieldCount);
        for (var i = 0; i < count; i++)
        {
            values[i] = GetValue(i);
        }

        return count;
    }

    public bool IsDBNull(int i) => GetValue(i) == DBNull.Value;
    /// <summary>
    /// Each getter unboxes to its exact type, so a DBNull or a mismatched type throws
    /// InvalidCastException. Enum columns come back as their underlying number, so GetInt32 serves
    /// int-based enums.
    /// </summary>
    public bool GetBoolean(int i) => (bool)GetValue(i);
    public byte GetByte(int i) => (byte)GetValue(i);
    public char GetChar(int i) => (char)GetValue(i);
    public DateTime GetDateTime(int i) => (DateTime)GetValue(i);
    public decimal GetDecimal(int i) => (decimal)GetValue(i);
    public double GetDouble(int i) => (double)GetValue(i);
    public float GetFloat(int i) => (float)GetValue(i);
    public Guid GetGuid(int i) => (Guid)GetValue(i);
    public short GetInt16(int i) => (short)GetValue(i);
    public int GetInt32(int i) => (int)GetValue(i);
    public long GetInt64(int i) => (long)GetValue(i);
    public string GetString(int i) => (string)GetValue(i);

    /// <summary>
    /// Chunked, nested and schema reads are not supported and throw.
    /// </summary>
    public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length) => throw new NotSupportedException();
    public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length) => throw new NotSupportedException();
    public IDataReader GetData(int i) => throw new NotSupportedException();
    public DataTable GetSchemaTable() => throw new NotSupportedException();
}
