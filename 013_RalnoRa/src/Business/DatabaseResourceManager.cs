using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using RalnoRa.Data;
using RalnoRa.Entities;

namespace RalnoRa.Business
{
    /// <summary>
    /// Stores and reads resources (pictures, documents, serialized objects) in the Resources table
    /// through <see cref="ResourceProvider{T}"/>. Byte arrays are stored as they are; any other
    /// content is serialized with the binary formatter.
    /// </summary>
    public class DatabaseResourceManager
    {
        /// <summary>Outcome of the last save.</summary>
        public enum ResultCode
        {
            OK = 0,
            Success = OK,
            /// <summary>The content is larger than the server accepts (max_allowed_packet).</summary>
            MySqlFileSize = 1,
            /// <summary>Any other database error.</summary>
            MySqlGeneric = 2,
            GenericError = 3,
            Unknown = GenericError
        }

        private readonly DbUniversal _currentDb;

        /// <summary>Result of the last <see cref="Save{T}"/>.</summary>
        public ResultCode Result { get; protected set; } = ResultCode.OK;

        public DatabaseResourceManager() : this(Db.CurrentDatabase)
        {
        }

        public DatabaseResourceManager(DbUniversal context)
        {
            _currentDb = context;
        }

        protected DbUniversal CurrentDb => _currentDb;

        /// <summary>The content stored under <paramref name="id"/>, or default when there is none.</summary>
        public T Get<T>(Guid id)
        {
            if (id == Guid.Empty)
                return default(T);
            var resource = new ResourceProvider<T>(_currentDb).Get(id);
            return resource == null ? default(T) : resource.Content;
        }

        /// <summary>The whole stored resource (content, hash, manager version), or null.</summary>
        public Resource<T> GetResource<T>(Guid id)
        {
            return id == Guid.Empty ? null : new ResourceProvider<T>(_currentDb).Get(id);
        }

        /// <summary>
        /// Stores a resource, giving it a new id when it has none and a hash of its content when
        /// it has none. Returns the id stored under, or Guid.Empty when the save failed
        /// (<see cref="Result"/> tells why).
        /// </summary>
        public Guid Save<T>(Resource<T> resource, bool isNew)
        {
            if (resource == null)
                throw new ArgumentNullException(nameof(resource));

            if (resource.Id == Guid.Empty)
            {
                resource.Id = Guid.NewGuid();
                isNew = true;
            }

            if (string.IsNullOrEmpty(resource.Hash) && resource.Content != null)
            {
                byte[] data = resource.Content as byte[] ?? ObjectToByteArray(resource.Content);
                resource.Hash = ComputeHash(data);
            }

            Result = new ResourceProvider<T>(_currentDb).Save(resource, isNew);
            return Result == ResultCode.OK ? resource.Id : Guid.Empty;
        }

        public bool Delete(Guid id)
        {
            if (id == Guid.Empty)
                return false;
            return new ResourceProvider<byte[]>(_currentDb).Delete(id);
        }

        /// <summary>
        /// The same delete, in the form the callers write with the key's type.
        /// </summary>
        public bool Delete<T>(Guid id)
        {
            return Delete(id);
        }

        /// <summary>Binary-formatter serialization of a content that is not a byte array; null gives null.</summary>
        public static byte[] ObjectToByteArray(object content)
        {
            if (content == null)
                return null;
            if (content is byte[] bytes)
                return bytes;

            using (var ms = new MemoryStream())
            {
                new BinaryFormatter().Serialize(ms, content);
                return ms.ToArray();
            }
        }

        /// <summary>Reverse of <see cref="ObjectToByteArray"/>; null or empty gives null.</summary>
        public static object ByteArrayToObject(byte[] data)
        {
            if (data == null || data.Length == 0)
                return null;

            using (var ms = new MemoryStream(data))
            {
                return new BinaryFormatter().Deserialize(ms);
            }
        }

        /// <summary>Hex MD5 of the stored bytes (what the Hash column holds).</summary>
        public static string ComputeHash(byte[] data)
        {
            if (data == null)
                return null;
            using (var md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(data)).Replace("-", string.Empty).ToLowerInvariant();
            }
        }
    }
}
