namespace UserScripts
{
    /// <summary>
    /// Mission{} の Status 列の値
    /// 名前は歴史的なもの。意味は以下の通り（SlgMission のタブ番号と一致）
    /// </summary>
    public enum MissionStatus
    {
        /// <summary>達成済み・報酬受取待ち（タブ0）</summary>
        Unachieved = 0,
        /// <summary>進行中（タブ1）</summary>
        Achieved = 1,
        /// <summary>報酬受取済み（タブ2）</summary>
        Completed = 2,
    }
}
