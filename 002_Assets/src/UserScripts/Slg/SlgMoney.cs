namespace UserScripts
{
    /// <summary>
    /// SLG 画面の所持金表示（ClubMoney と同じ表示）
    /// </summary>
    public class SlgMoney : ClubMoney
    {
    }
}
