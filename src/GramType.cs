using System;

namespace Nooj
{
	/// <summary>
	/// GramType: the kind of a grammar: inflection and derivation (.nof), morphology (.nom),
	/// syntax (.nog).
	/// </summary>
	public enum GramType
	{
		FLX,
		MORPHO,
		SYNTAX
	}
}
