/*
 * Holds a nonpoint source's buildup and washoff parameters as two five-slot string arrays seeded
 * from defaults. CreateCopy copies both into a fresh instance with the same ID. No ObjType is set.
 */
using System;

namespace PCSWMM
{
	[Serializable]
	public class TNonpointSource : TObject
	{
		public TNonpointSource()
		{
			this.ID = "";
			this.BuildupData = new string[5];
			this.WashoffData = new string[5];
			AppHelpers.CopyStringArray(FieldCatalog.BuildupDefaults, this.BuildupData);
			AppHelpers.CopyStringArray(FieldCatalog.WashoffDefaults, this.WashoffData);
		}

		public override TObject CreateCopy()
		{
			TNonpointSource tn = new TNonpointSource
			{
				ID = this.ID
			};
			AppHelpers.CopyStringArray(this.BuildupData, tn.BuildupData);
			AppHelpers.CopyStringArray(this.WashoffData, tn.WashoffData);
			return tn;
		}

		public string[] BuildupData;

		public string[] WashoffData;
	}
}
