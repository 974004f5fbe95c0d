/*
 * Holds rule text under an ID; CreateCopy copies both.
 */
using System;

namespace PCSWMM
{
	[Serializable]
	public class TRule : TObject
	{
		public override TObject CreateCopy()
		{
			return new TRule
			{
				ID = this.ID,
				Rules = this.Rules
			};
		}

		public string Rules;
	}
}
