/*
 * Wraps a ScanStatusEnum for display and comparison. InProgress is shown as "In Progress", and
 * every other value is shown by its enum name. Two values are equal when their enum values match.
 * CompareTo orders by the enum's underlying values and throws when given anything other than a
 * ScanStatus.
 */
using System;
using CALVIVAN.Application.Properties;

namespace CALVIVAN.Application.Models
{
	public struct ScanStatus : IComparable
	{
		private readonly ScanStatusEnum _value;

		public ScanStatus(ScanStatusEnum value)
		{
			_value = value;
		}

		public override string ToString()
		{
			if (_value == ScanStatusEnum.InProgress)
			{
				return InProgessStatusString;
			}
			return _value.ToString();
		}

		public string AsString => ToString();

		public string InProgessStatusString => "In Progress";

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			// A boxed ScanStatus is required here, so comparing with a bare ScanStatusEnum returns
			// false.
			if (obj is ScanStatus)
			{
				if (((ScanStatus) obj)._value == _value)
				{
					return true;
				}
			}

			return false;
		}

	    /// <summary>
	    /// Orders by the status value.
	    /// </summary>
	    public int CompareTo(object obj) { return _value.CompareTo(((ScanStatus) obj)._value); }
    }
}
