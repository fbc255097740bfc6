/*
 * Declares plain data holders: structs made only of public fields with no logic, two single-method
 * interfaces, a three-member enum and one compile-time build flag. Because the records are
 * structs, assigning one or passing it by value copies every field, so changing a copy leaves the
 * original untouched. A default instance has null strings, zero numbers and false flags, and any
 * code that reads these records has to cope with that. No type here refers to another, so any link
 * between them lives in the code that fills and reads them.
 */
namespace UserScripts
{
    /// <summary>
    /// This is a mutable struct, so an element read from a List&lt;DrinkData&gt; through its
    /// indexer is a copy, and a changed field must be written back into the list to stick. Array
    /// elements, by contrast, can be changed in place.
    /// </summary>
    public struct DrinkData
    {
        public string Id;
        public bool Bottle;
        public string Cond;
        public string DrinkName;
        public int Price;
        public int Alcohol;
        public int Amount;
        public string Result;
        public bool A;
        public bool B;
        public bool C;
    }

    /// <summary>
    /// The struct holds three int fields and three bool fields, each suffixed A, B or C. Nothing in
    /// the struct ties a matching pair together beyond the shared suffix.
    /// </summary>
    public struct FoodData
    {
        public string Id;
        public string Cond;
        public string FoodName;
        public int Price;
        public string Detail;
        public string Result;
        public int ResultA;
        public int ResultB;
        public int ResultC;
        public bool ResultScenarioA;
        public bool ResultScenarioB;
        public bool ResultScenarioC;
    }

    /// <summary>
    /// The struct mixes fixed text fields with counters and flags. In a default instance every int
    /// is 0 and every bool is false, so a fresh record has all counters at zero and all flags
    /// cleared until it is filled.
    /// </summary>
    public struct HeroineData
    {
        public string Id;
        public string Name;
        public string DisplayName;
        public string DisplayFullName;
        public int AfterCount;
        public bool AfterInterval;
        public int Love;
        public int LovePoint;
        public bool LoveMaxFlg;
        public int YoiLine;
        public int SelectCount;
        public int MapCount;
        public bool FoodSp;
        public int Game1WinCount;
        public int Game2WinCount;
        public bool BirthdayEvent;
        public bool BirthdayPresent;
        public bool BirthdayMonth;
        public bool BirthdayWeek;
        public bool PresentCount;
        public bool Vip;
        public int VipCount;
    }

    /// <summary>
    /// The only method takes no arguments and returns nothing, so an implementer is handed no data
    /// and must read whatever it needs from its own state.
    /// </summary>
    public interface IRefreshView
    {
        void Refresh();
    }

    /// <summary>
    /// Implementers get one string per call and return nothing. The string arrives exactly as
    /// given, so null or empty values reach the implementer unless the caller filters them out.
    /// </summary>
    public interface IScenarioReturnReceiver
    {
        void OnScenarioReturn(string returnTag);
    }

    /// <summary>
    /// Num and NumMax are independent ints. Nothing in the struct itself keeps Num at or below
    /// NumMax, or keeps it from going negative.
    /// </summary>
    public struct ItemData
    {
        public string Name;
        public string Id;
        public string Heroine;
        public string ItemName;
        public string Detail;
        public bool ItemOpen;
        public bool SlgItem;
        public int SlgItemTab;
        public bool SlgItemUse;
        public bool SlgItemLock;
        public bool SlgItemLockUsed;
        public string SlgShop;
        public int SlgShopTab;
        public bool SlgShopUse;
        public string ClubPresent;
        public string ClubPresentDetail;
        public string ClubTalk;
        public string ClubTalkDetail;
        public int BuyPrice;
        public int SellPrice;
        public int Num;
        public int NumMax;
        public string ResultDetail;
        public string ResultType;
        public string Result;
        public string ResultParam;
        public string ResultValue;
        public string ResultDialogMessage;
        public string ResultSe;
        public string ResultScenario;
    }

    /// <summary>
    /// Like Num and NumMax in ItemData, Count and CountMax are plain ints with no bound between
    /// them. Only the code that uses the record can keep Count within CountMax.
    /// </summary>
    public struct JobData
    {
        public string Id;
        public int Count;
        public int CountMax;
        public string CountMaxDetail;
        public bool SameDayDone;
        public bool Random;
        public string Cond;
        public string CondDetail;
        public string Title;
        public string Detail;
        public int BasePrice;
        public int Action;
        public string ApplyCond;
        public string ApplyCondDetail;
        public string ResultStatusBounusParam;
        public string ResultStatusBounusParamDetail;
        public string ResultScenario;
        public string ResultScenarioCond;
        public string ResultParam;
        public string ResultStatus;
        public string ResultItem;
        public int ResultItemNum;
        public string ResultItemDetail;
    }

    /// <summary>
    /// LinkAData, LinkBData, LinkCData and LinkCommandData have the same seven fields in the same
    /// order, but they are distinct types, so one cannot be assigned to another. Code that handles
    /// all four needs a separate path for each, or a field-by-field copy.
    /// </summary>
    public struct LinkAData
    {
        public string Id;
        public int SortOrder;
        public string Command;
        public string Message;
        public string Time;
        /// <summary>
        /// WaitTime is a float, while the neighbouring Time field is a string, so nothing here
        /// converts between the two.
        /// </summary>
        public float WaitTime;
        public int Point;
    }

    public struct LinkBData
    {
        public string Id;
        public int SortOrder;
        public string Command;
        public string Message;
        public string Time;
        public float WaitTime;
        public int Point;
    }

    public struct LinkCData
    {
        public string Id;
        public int SortOrder;
        public string Command;
        public string Message;
        public string Time;
        public float WaitTime;
        public int Point;
    }

    public struct LinkCommandData
    {
        public string Id;
        public int SortOrder;
        public string Command;
        public string Message;
        public string Time;
        public float WaitTime;
        public int Point;
    }

    /// <summary>
    /// Besides ids and texts, the struct holds three ints and several bool flags. All the flags are
    /// false in a default record.
    /// </summary>
    public struct LinkData
    {
        public string Id;
        public bool AlertFlg;
        public bool ReadFlg;
        public bool ResCompFlg;
        public string ResSelect;
        public bool WeekendReadFlg;
        public string Cond;
        public string CondTmp;
        public string CondDetail;
        public string Detail;
        public string Heroine;
        public string ScreenName;
        public string Date;
        public int Order;
        public int WaitWeek;
        public int TrigWeek;
    }

    /// <summary>
    /// Members A, B and C carry the underlying values 0, 1 and 2, so default(LinkTalkTable), and
    /// any unset field of this type, equals A.
    /// </summary>
    public enum LinkTalkTable
    {
        A,
        B,
        C
    }

    /// <summary>
    /// Tutorial and NotTutorial are separate bools, as are TutorialPage and NotTutorialPage. The
    /// struct therefore allows both of a pair to be true, or both false, at once, and any
    /// exclusivity must be kept by the code that fills them.
    /// </summary>
    public struct ManualData
    {
        public string Id;
        public string View;
        public string Cond;
        public int Page;
        public bool ReadFlg;
        public string Image;
        public bool Tutorial;
        public bool NotTutorial;
        public bool TutorialPage;
        public bool NotTutorialPage;
    }

    /// <summary>
    /// Status is a plain int with no enum behind it, so the meaning of each number is set only by
    /// the code that reads it.
    /// </summary>
    public struct MissionData
    {
        public string Id;
        public bool Trial;
        public int Status;
        public bool ShowFlg;
        public string Cond;
        public string CondDetail;
        public string Title;
        public string CompleteParam;
        public string CompleteCond;
        public string Detail;
        public string Result;
        public string ResultDetail;
        public string ResultExe;
        public string ResultDetailExe;
        public string ResultDialogMessage;
    }

    /// <summary>
    /// Every field is a string, Height and Weight included, so any numeric parsing of them happens
    /// outside this struct.
    /// </summary>
    public struct ProfileData
    {
        public string Heroine;
        public string NameText;
        public string Image;
        public string Profile;
        public string Barthday;
        public string Seiza;
        public string Blood;
        public string Height;
        public string Weight;
        public string Secret1;
        public string Secret2;
        public string Secret3;
    }

    /// <summary>
    /// The struct holds two independent read flags per Id, and a default record has both false.
    /// </summary>
    public struct ReadScenarioData
    {
        public string Id;
        public bool SystemReadFlg;
        public bool ReadFlg;
    }

    /// <summary>
    /// Month and Week are plain ints with no range enforced, and both are 0 in a default record.
    /// </summary>
    public struct ScheduleData
    {
        public string Name;
        public string Id;
        public bool ReadFlg;
        public bool ShowFlg;
        public string Cond;
        public int Month;
        public int Week;
        public string Detail;
    }

    /// <summary>
    /// Border and NextBorder are unrelated ints at this level, so nothing here ensures that
    /// NextBorder exceeds Border.
    /// </summary>
    public struct SkinshipData
    {
        public string Id;
        public string Type;
        public bool R18;
        public int Border;
        public int NextBorder;
        public int Tokimeki;
        public int NgLove;
        public int NgTokimeki;
        public string Detail;
        public bool Vip;
        public bool Trial;
        public string Scenario;
        public int AfterReq;
    }

    /// <summary>
    /// Count is the only numeric field. All the result fields are strings, so turning them into
    /// other types happens elsewhere.
    /// </summary>
    public struct SubEventData
    {
        public string Id;
        public string View;
        public string Map;
        public string Spot1;
        public string Spot2;
        public string SpotShop;
        public string Cond;
        public string CondDetail;
        public int Count;
        public string CountCond;
        public string CountCondDetail;
        public bool Random;
        public string Title;
        public string Detail;
        public string ResultDetail;
        public string ResultDialog;
        public string ResultParam;
        public string ResultParamA;
        public string ResultParamB;
        public string ResultParamC;
        public string ResultItemDetail;
        public string ResultItem;
    }

    /// <summary>
    /// TalkAData, TalkBData and TalkCData share one five-field layout, which is also how TalkData
    /// begins. They are still separate types, with no conversion between them.
    /// </summary>
    public struct TalkAData
    {
        public string Name;
        public string Id;
        public string Cond;
        public bool ReadFlg;
        public string Scenario;
    }

    public struct TalkBData
    {
        public string Name;
        public string Id;
        public string Cond;
        public bool ReadFlg;
        public string Scenario;
    }

    public struct TalkCData
    {
        public string Name;
        public string Id;
        public string Cond;
        public bool ReadFlg;
        public string Scenario;
    }

    /// <summary>
    /// After the five shared fields come nine Select groups, A1 to C3. Each group is a Text, Label
    /// and Result string, making 27 strings in all, and an unfilled group simply stays null.
    /// </summary>
    public struct TalkData
    {
        public string Name;
        public string Id;
        public string Cond;
        public bool ReadFlg;
        public string Scenario;
        public string SelectA1Text;
        public string SelectA1Label;
        public string SelectA1Result;
        public string SelectA2Text;
        public string SelectA2Label;
        public string SelectA2Result;
        public string SelectA3Text;
        public string SelectA3Label;
        public string SelectA3Result;
        public string SelectB1Text;
        public string SelectB1Label;
        public string SelectB1Result;
        public string SelectB2Text;
        public string SelectB2Label;
        public string SelectB2Result;
        public string SelectB3Text;
        public string SelectB3Label;
        public string SelectB3Result;
        public string SelectC1Text;
        public string SelectC1Label;
        public string SelectC1Result;
        public string SelectC2Text;
        public string SelectC2Label;
        public string SelectC2Result;
        public string SelectC3Text;
        public string SelectC3Label;
        public string SelectC3Result;
    }

    /// <summary>
    /// ShowFlg and ShowOrder are independent, so a record carries an ordering value even when its
    /// flag is false.
    /// </summary>
    public struct ZData
    {
        public string Id;
        public bool ShowFlg;
        public int ShowOrder;
        public string Cond;
        public string CondDetail;
        public string Heroine;
        public string ScreenName;
        public string Account;
        public string Post;
        public string PostImage;
    }

    public static class GameBuildFlags
    {
        /// <summary>
        /// IsTrial is a const, so its value is copied into every referencing assembly at compile
        /// time and branches on it are fixed then. Changing it takes a rebuild of those assemblies.
        /// </summary>
        public const bool IsTrial = true;
    }
}
