// Stand-in for SecureTypeForUnity, the anti-cheat value types: each keeps its value XOR-ed with a
// per-value key beside a check sum, so the plain number is never in memory; a value whose check
// fails on reading (edited in memory) raises ISecureTypeWrapper.SecureTypeHackEvent.
using System;
using System.Runtime.InteropServices;

namespace SecureTypeForUnity
{
	public static class ISecureTypeWrapper
	{
		public delegate void SecureTypeHackHandler();

		public static event SecureTypeHackHandler SecureTypeHackEvent;

		static readonly Random s_random = new Random();

		internal static int NewKey()
		{
			lock (s_random)
				return s_random.Next(int.MinValue, int.MaxValue);
		}

		// Decodes enc with key and raises the hack event when the check sum does not match.
		internal static int Decode(int enc, int key, int chk)
		{
			int v = enc ^ key;
			if (unchecked(v + key) != chk && SecureTypeHackEvent != null)
				SecureTypeHackEvent();
			return v;
		}
	}

	/// <summary>A secure value seen as a number, for comparing values of any secure type.</summary>
	public class SecureTypeBase
	{
		readonly double m_value;

		public SecureTypeBase(double value)
		{
			m_value = value;
		}

		public static bool operator ==(SecureTypeBase a, double b)
		{
			return (object)a != null && a.m_value == b;
		}

		public static bool operator !=(SecureTypeBase a, double b)
		{
			return !(a == b);
		}
	}

	public struct SecureInt
	{
		int m_key, m_enc, m_chk;

		public SecureInt(int v)
		{
			m_key = ISecureTypeWrapper.NewKey();
			m_enc = v ^ m_key;
			m_chk = unchecked(v + m_key);
		}

		public int Value
		{
			get { return ISecureTypeWrapper.Decode(m_enc, m_key, m_chk); }
		}

		public static implicit operator SecureInt(int v) { return new SecureInt(v); }

		public static implicit operator int(SecureInt v) { return v.Value; }

		public static explicit operator SecureTypeBase(SecureInt v) { return new SecureTypeBase(v.Value); }

		public override string ToString() { return Value.ToString(); }
	}

	public struct SecureUInt
	{
		SecureInt m_value;

		public SecureUInt(uint v)
		{
			m_value = new SecureInt(unchecked((int)v));
		}

		public uint Value
		{
			get { return unchecked((uint)m_value.Value); }
		}

		public static implicit operator SecureUInt(uint v) { return new SecureUInt(v); }

		public static implicit operator uint(SecureUInt v) { return v.Value; }

		public static explicit operator SecureTypeBase(SecureUInt v) { return new SecureTypeBase(v.Value); }

		public override string ToString() { return Value.ToString(); }
	}

	public struct SecureFloat
	{
		[StructLayout(LayoutKind.Explicit)]
		struct Bits
		{
			[FieldOffset(0)] public float f;
			[FieldOffset(0)] public int i;
		}

		SecureInt m_bits;

		public SecureFloat(float v)
		{
			Bits b = new Bits();
			b.f = v;
			m_bits = new SecureInt(b.i);
		}

		public float Value
		{
			get
			{
				Bits b = new Bits();
				b.i = m_bits.Value;
				return b.f;
			}
		}

		public static implicit operator SecureFloat(float v) { return new SecureFloat(v); }

		public static implicit operator SecureFloat(SecureInt v) { return new SecureFloat(v.Value); }

		public static implicit operator float(SecureFloat v) { return v.Value; }

		public static explicit operator SecureTypeBase(SecureFloat v) { return new SecureTypeBase(v.Value); }

		public override string ToString() { return Value.ToString(); }
	}

	public struct SecureBool
	{
		SecureInt m_value;

		public SecureBool(bool v)
		{
			m_value = new SecureInt(v ? 1 : 0);
		}

		public bool Value
		{
			get { return m_value.Value != 0; }
		}

		public static implicit operator SecureBool(bool v) { return new SecureBool(v); }

		public static implicit operator bool(SecureBool v) { return v.Value; }

		public override string ToString() { return Value.ToString(); }
	}
}
