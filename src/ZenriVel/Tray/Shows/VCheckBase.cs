/*
 * Base for verification checks. Each check gets an identifier made of its prefix number and an
 * optional qualifier. Two checks are equal when their identifiers match ordinally, so sets and
 * dictionaries treat checks with the same identifier as one.
 */
namespace ZenriVel.Tray.Shows
{
	internal abstract class VCheckBase : IEquatable<VCheckBase>
	{
		#region Constructors

		protected VCheckBase(CheckIdPrefix prefix, string? qualifier = null)
		{
			// Prefix value 12 with qualifier x.dll gives 12_x.dll; a null or empty qualifier gives
			// just 12.
			string checkId = ((int)prefix).ToString();
			if (!string.IsNullOrEmpty(qualifier))
			{
				checkId += "_" + qualifier;
			}

			CheckIdentifier = checkId;
		}

		#endregion

		#region Properties

		public string CheckIdentifier { get; }

		#endregion

		#region IEquatable

		public bool Equals(VCheckBase? other)
		{
			if (other is null) return false;

			if (ReferenceEquals(this, other)) return true;

			return CheckIdentifier.Equals(other.CheckIdentifier, StringComparison.Ordinal);
		}

		public override bool Equals(object? obj)
		{
			return Equals(obj as VCheckBase);
		}

		public override int GetHashCode()
		{
			return CheckIdentifier.GetHashCode();
		}

		#endregion

		#region Abstract members

		public abstract string Description { get; }

		public abstract void Check(Verifier verifier);

		#endregion
	}
}
