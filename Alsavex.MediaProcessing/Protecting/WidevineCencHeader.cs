/*
 * A protobuf-net contract for the Widevine CENC header, with fields numbered 1 to 7. A new
 * instance is set up with a collection initializer, then passed to Serializer.Serialize. Optional
 * members whose value equals their DefaultValue are left out of the output, so only the fields
 * that were set add bytes.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace Alsavex.MediaProcessing.Protecting
{
	[global::System.Serializable, global::ProtoBuf.ProtoContract(Name = @"WidevineCencHeader")]
	internal class WidevineCencHeader : global::ProtoBuf.IExtensible
	{
		/// <summary>
		/// Holds fields that map to no member, so they survive a round trip.
		/// Extensible.GetExtensionObject creates it only when asked.
		/// </summary>
		private global::ProtoBuf.IExtension extensionObject;

		public WidevineCencHeader() {}

		/// <summary>
		/// Matches the DefaultValue attribute, so UNENCRYPTED (wire value 0) is not written.
		/// </summary>
		private Algorithm _algorithm = Algorithm.UNENCRYPTED;

		[global::ProtoBuf.ProtoMember(1, IsRequired = false, Name = @"algorithm", DataFormat =
			global::ProtoBuf.DataFormat.TwosComplement), global::System.ComponentModel.DefaultValue(Algorithm.UNENCRYPTED)]
		public Algorithm algorithm
		{
			get { return _algorithm; }
			set { _algorithm = value; }
		}

		/// <summary>
		/// Read-only with no setter, so entries are added to this list rather than assigned. Each
		/// byte array becomes its own occurrence of field 2.
		/// </summary>
		private readonly global::System.Collections.Generic.List<byte[]> _key_id =
			new global::System.Collections.Generic.List<byte[]>();

		[global::ProtoBuf.ProtoMember(2, Name = @"key_id", DataFormat = global::ProtoBuf.DataFormat.Default)]
		public List<byte[]> key_id
		{
			get { return _key_id; }
		}

		private string _provider = "";

		[global::ProtoBuf.ProtoMember(3, IsRequired = false, Name = @"provider", DataFormat = global::ProtoBuf.DataFormat.Default)]
		[global::System.ComponentModel.DefaultValue("")]
		public string provider
		{
			get { return _provider; }
			set { _provider = value; }
		}

		/// <summary>
		/// A null content_id is never written.
		/// </summary>
		private byte[] _content_id = null;

		[global::ProtoBuf.ProtoMember(4, IsRequired = false, Name = @"content_id", DataFormat = global::ProtoBuf.DataFormat.Default)]
		[global::System.ComponentModel.DefaultValue(null)]
		public byte[] content_id
		{
			get { return _content_id; }
			set { _content_id = value; }
		}

		private string _track_type = "";

		[global::ProtoBuf.ProtoMember(5, IsRequired = false, Name = @"track_type", DataFormat = global::ProtoBuf.DataFormat.Default)]
		[global::System.ComponentModel.DefaultValue("")]
		public string track_type
		{
			get { return _track_type; }
			set { _track_type = value; }
		}

		private string _policy = "";

		[global::ProtoBuf.ProtoMember(6, IsRequired = false, Name = @"policy", DataFormat = global::ProtoBuf.DataFormat.Default)]
		[global::System.ComponentModel.DefaultValue("")]
		public string policy
		{
			get { return _policy; }
			set { _policy = value; }
		}

		/// <summary>
		/// A key_period of 0 is left out, because it equals the default.
		/// </summary>
		private uint _key_period = default(uint);

		[global::ProtoBuf.ProtoMember(7, IsRequired = false, Name = @"key_period", DataFormat =
			global::ProtoBuf.DataFormat.TwosComplement), global::System.ComponentModel.DefaultValue(default(uint))]
		public uint key_period
		{
			get { return _key_period; }
			set { _key_period = value; }
		}

		global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
		{
			return global::ProtoBuf.Extensible.GetExtensionObject(ref extensionObject, createIfMissing);
		}

		/// <summary>
		/// The ProtoEnum values are the numbers written on the wire. AESCTR is written as 1.
		/// </summary>
		[global::ProtoBuf.ProtoContract(Name =@"Algorithm")]
		public enum Algorithm
		{
			
			[global::ProtoBuf.ProtoEnum(Name = @"UNENCRYPTED", Value = 0)]
			UNENCRYPTED = 0,
			
			[global::ProtoBuf.ProtoEnum(Name = @"AESCTR", Value = 1)]
			AESCTR = 1,
		}
	}
}
