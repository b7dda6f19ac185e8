using System;

namespace MySystem.SpModels
{
    /// <summary>
    /// RightDic
    /// </summary>
    public class RightDic {

		/// <summary>Id</summary>
		public string Id { get; set; }

		/// <summary>Icon</summary>
		public string Icon { get; set; }

		/// <summary>Name</summary>
		public string Name { get; set; }

		/// <summary>Url</summary>
		public string Url { get; set; }

		/// <summary>RightLevel</summary>
		public int RightLevel { get; set; }

		/// <summary>Sort</summary>
		public int Sort { get; set; }

		/// <summary>MainMenu</summary>
		public UInt64 MainMenu { get; set; }

		/// <summary>MainStat</summary>
		public UInt64 MainStat { get; set; }

		/// <summary>MainDataList</summary>
		public UInt64 MainDataList { get; set; }


    }
}
