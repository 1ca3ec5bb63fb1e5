// Stand-in for the Android platform: the Java.* and Javax.* types the app calls (Mono.Android's bindings).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Java.Lang
{
	public class Object : IDisposable
	{
		/// <summary>
		/// Does nothing in this stub; in Mono.Android, Dispose releases the Java peer.
		/// </summary>
		public void Dispose() { }
	}
}

namespace Java.Interop
{
	/// <summary>Exports a method to Java under the given name (the WebView bridge finds it by this name).</summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class ExportAttribute : Attribute
	{
		public ExportAttribute(string name) { Name = name; }
		public string Name { get; }
	}
}

namespace Java.IO
{
	public class File : Java.Lang.Object { }
}

namespace Java.Util
{
	public enum CalendarField { Year = 1, Month = 2, DayOfMonth = 5, HourOfDay = 11, Minute = 12, Second = 13 }

	/// <summary>A calendar in the device's local time zone.</summary>
	public class Calendar : Java.Lang.Object
	{
		DateTime _local = DateTime.Now;

		public static Calendar Instance => new Calendar();

		public void Set(CalendarField field, int value)
		{
			var d = _local;
			switch (field)
			{
				// For Year and Month, a day past the new month's end is clamped to that month's
				// last day, and a month outside 0–11 throws. Java's lenient Calendar rolls both
				// over into later months instead.
				case CalendarField.Year: _local = new DateTime(value, d.Month, Math.Min(d.Day, DateTime.DaysInMonth(value, d.Month)), d.Hour, d.Minute, d.Second, d.Millisecond, DateTimeKind.Local); break;
				case CalendarField.Month: _local = new DateTime(d.Year, value + 1, Math.Min(d.Day, DateTime.DaysInMonth(d.Year, value + 1)), d.Hour, d.Minute, d.Second, d.Millisecond, DateTimeKind.Local); break;
				case CalendarField.DayOfMonth: _local = d.AddDays(value - d.Day); break;
				case CalendarField.HourOfDay: _local = d.AddHours(value - d.Hour); break;
				case CalendarField.Minute: _local = d.AddMinutes(value - d.Minute); break;
				case CalendarField.Second: _local = d.AddSeconds(value - d.Second); break;
			}
		}

		public long TimeInMillis => new DateTimeOffset(_local).ToUnixTimeMilliseconds();
	}
}

namespace Javax.Crypto
{
	public interface ISecretKey : Java.Security.IKey { }
}

namespace Java.Security
{
	public interface IKey
	{
		string Algorithm { get; }
		string Format { get; }
		byte[] GetEncoded();
	}

	/// <summary>
	/// A key store kept in the stream the caller hands it: a header, a salt, the entries, and an
	/// HMAC-SHA256 keyed from the store password, so a wrong password refuses to load.
	/// </summary>
	public class KeyStore : Java.Lang.Object
	{
		public interface ILoadStoreParameter { }
		public interface IEntry { }
		public interface IProtectionParameter { }

		public class SecretKeyEntry : Java.Lang.Object, IEntry
		{
			public SecretKeyEntry(Javax.Crypto.ISecretKey secretKey) { SecretKey = secretKey; }
			public Javax.Crypto.ISecretKey SecretKey { get; }
		}

		public class PasswordProtection : Java.Lang.Object, IProtectionParameter
		{
			public PasswordProtection(char[] password) { }
		}

		class RawKey : Javax.Crypto.ISecretKey
		{
			public string Algorithm { get; set; }
			public string Format { get; set; }
			public byte[] Bytes;
			public byte[] GetEncoded() => (byte[])Bytes.Clone();
		}

		const string Header = "STANDIN-KEYSTORE-1";
		Dictionary<string, RawKey> _entries;

		public static string DefaultType => "BKS";

		/// <summary>
		/// Any type name gives a store here; Java throws for an unknown type.
		/// </summary>
		public static KeyStore GetInstance(string type) => new KeyStore();

		public void Load(ILoadStoreParameter parameter) => _entries = new Dictionary<string, RawKey>();

		static byte[] Mac(char[] password, byte[] salt, byte[] data)
		{
			var key = Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(password ?? new char[0]), salt, 10000, HashAlgorithmName.SHA256, 32);
			using (var hmac = new HMACSHA256(key)) return hmac.ComputeHash(data);
		}

		/// <summary>
		/// A null password is still checked here, as an empty one; Java skips the integrity check
		/// when the password is null.
		/// </summary>
		public void Load(Stream stream, char[] password)
		{
			if (stream == null) { Load((ILoadStoreParameter)null); return; }
			var buffer = new MemoryStream();
			stream.CopyTo(buffer);
			var all = buffer.ToArray();
			if (all.Length < 32) throw new IOException("Keystore is damaged");
			var body = all.Take(all.Length - 32).ToArray();
			using (var reader = new BinaryReader(new MemoryStream(body)))
			{
				if (reader.ReadString() != Header) throw new IOException("Not a keystore");
				var salt = reader.ReadBytes(16);
				if (!Mac(password, salt, body).SequenceEqual(all.Skip(all.Length - 32)))
					throw new IOException("Keystore was tampered with, or password was incorrect");
				var entries = new Dictionary<string, RawKey>();
				int count = reader.ReadInt32();
				for (int i = 0; i < count; i++)
				{
					var alias = reader.ReadString();
					entries[alias] = new RawKey { Algorithm = reader.ReadString(), Format = reader.ReadString(), Bytes = reader.ReadBytes(reader.ReadInt32()) };
				}
				_entries = entries;
			}
		}

		public void Store(Stream stream, char[] password)
		{
			var body = new MemoryStream();
			using (var writer = new BinaryWriter(body, Encoding.UTF8, true))
			{
				writer.Write(Header);
				writer.Write(RandomNumberGenerator.GetBytes(16));
				writer.Write(_entries.Count);
				foreach (var entry in _entries)
				{
					writer.Write(entry.Key);
					writer.Write(entry.Value.Algorithm ?? "");
					writer.Write(entry.Value.Format ?? "");
					writer.Write(entry.Value.Bytes.Length);
					writer.Write(entry.Value.Bytes);
				}
			}
			var bytes = body.ToArray();
			var salt = new byte[16];
			Array.Copy(bytes, Encoding.UTF8.GetByteCount(Header) + 1, salt, 0, 16);
			stream.Write(bytes, 0, bytes.Length);
			var mac = Mac(password, salt, bytes);
			stream.Write(mac, 0, mac.Length);
		}

		/// <summary>
		/// The protection is ignored here and in GetEntry; Java's BKS store checks an entry's
		/// password.
		/// </summary>
		public void SetEntry(string alias, IEntry entry, IProtectionParameter protection)
		{
			var key = ((SecretKeyEntry)entry).SecretKey;
			_entries[alias] = new RawKey { Algorithm = key.Algorithm, Format = key.Format, Bytes = key.GetEncoded() };
		}

		public IEntry GetEntry(string alias, IProtectionParameter protection)
		{
			return _entries.TryGetValue(alias, out var key)
				? new SecretKeyEntry(new RawKey { Algorithm = key.Algorithm, Format = "RAW", Bytes = key.Bytes })
				: null;
		}
	}
}
