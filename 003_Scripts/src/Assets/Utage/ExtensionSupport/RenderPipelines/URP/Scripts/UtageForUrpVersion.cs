namespace Utage.RenderPipeline.Urp
{
	/// <summary>
	/// UtageForUrp のバージョン
	/// </summary>
	public static class UtageForUrpVersion
	{
		/// <summary> バージョン </summary>
		public const int Version = 2;
	}
}
