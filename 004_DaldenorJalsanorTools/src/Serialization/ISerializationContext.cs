using System.Reflection;

namespace Daldenor.Jalsanor.Tools.Serialization
{
	/// <summary>
	/// Decides which members XElementSerializer writes and reads.
	/// </summary>
	public interface ISerializationContext
	{
		bool NeedSerialize(MemberInfo member);
	}
}
