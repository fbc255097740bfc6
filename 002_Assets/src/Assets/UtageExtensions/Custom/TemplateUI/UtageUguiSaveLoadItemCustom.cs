/*
 * Save/load slot items: an empty renamed subclass, and a TextMeshPro variant that fills a slot
 * with thumbnail, title, date and extra fields read from the save's parameters. Refresh is the
 * entry point. It sets the slot label, chooses the thumbnail and writes the texts. For a filled
 * slot it calls RefreshCustomParams for money and in-game date. It ends by swapping the button's
 * sprites for a filled or empty slot, and that swap schedules a check one frame later that
 * restores the normal sprite when mouse focus is not accepted.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;
using UnityEngine.UI;
using Utage;
using TMPro;
using System.Collections;
using CommonLib.EventSystem;

namespace UtageCustom
{
	//セーブ・ロード画面：UtageCustom名前空間
	//Unityのスクリプト再コンパイルでコンポーネントが消えないように、
	//既存のコンポーネントを継承して改造したいときは、コピーしたコードに
	//名前空間を付けて、別名にしてください
	[AddComponentMenu("UtageCustom/TemplateUI/UtageUguiSaveLoadItemCustom")]
	public class UtageUguiSaveLoadItemCustom : UtageUguiSaveLoadItem
	{
	}
	[AddComponentMenu("UtageCustom/TemplateUI/UtageUguiSaveLoadItemTMPCustom")]
	public class UtageUguiSaveLoadItemTMPCustom : UtageUguiSaveLoadItem, IUsingTextMeshPro
	{
		/// <summary>
		/// リッチテキストの表示方式
		/// </summary>
		public enum RichTextType
		{
			Enable,     //UguiのRichTextをそのまま利用
			Disable,    //リッチテキスト無効
			EmojiOnly, //絵文字のみタグを有効
		};

		[SerializeField]
		protected RichTextType richTextType = RichTextType.Enable;
		/// <summary>
		/// リッチテキストの有効化設定
		/// </summary>
		public RichTextType RichText => richTextType;

		//カスタムパラメータ表示用
		[SerializeField]
		public TextMeshProUGUI DataMoney;

		[SerializeField]
		public TextMeshProUGUI DataDate;

		/// <summary>
		/// These names are looked up in the save's parameters; a missing or non-integer one reads
		/// as 0.
		/// </summary>
		private string moneyParamName = "manage_money";

		private string monthParamName = "manage_month";

		private string weekParamName = "manage_week";

		[SerializeField]
		public Button slogBg;

		[SerializeField]
		public Sprite slogBgSprite;

		[SerializeField]
		public Sprite slogBgSpriteEnter;

		[SerializeField]
		public Sprite slogBgisSpriteSaved;    //データが入っている場合のスプライト

		[SerializeField]
		public Sprite slogBgisSpriteSavedEnter;

		//セーブデータのテキスト
		public override void SetText(string str)
		{
			//リッチテキスト設定
			switch (RichText)
			{
				// Disable strips all tags, EmojiOnly keeps only emoji tags, and Enable passes the
				// string unchanged.
				case RichTextType.Disable:
					str = new TextData(str).NoneMetaString;
					break;
				case RichTextType.EmojiOnly:
					str = new TextData(str).MakeNoneMetaStringWithEmojiTMP();
					break;
				case RichTextType.Enable:
				default:
					break;
			}

			NovelTextComponentWrapper.SetText(text, textTmp, str);
		}
		/// <summary>
		/// index is zero-based, so the first slot shows formatNo filled with 1.
		/// </summary>
		public override void Refresh(bool isSave)
		{
			//No.XXを設定
			SetTextNo(string.Format(formatNo, index + 1));

			if (this.data.IsSaved)
			{
				//セーブデータサムネイル
				//画像未設定 または セーブデータが自動の場合、アイコンを設定する
				//画像未設定は旧saveデータの互換用
				if (this.data.Type == AdvSaveData.SaveDataType.Auto ||
					this.data.Texture == null)
				{
					// Auto slots use autoSaveIcon when it is set. Otherwise, and for saves without
					// a texture, a UtageUguiSaveLoadItemThumbnail on the same object may supply
					// one. If that fails, the image is cleared and tinted black.
					if (this.data.Type == AdvSaveData.SaveDataType.Auto && autoSaveIcon != null)
					{
						captureImage.texture = autoSaveIcon;
						captureImage.color = Color.white;
					}
					else
					{
						UtageUguiSaveLoadItemThumbnail thumb;
						if (this.TryGetComponent<UtageUguiSaveLoadItemThumbnail>(out thumb)
						 && thumb.TrySetThumbnail(this.data))
						{
							captureImage.color = Color.white;
						}
						else
						{
							captureImage.texture = null;
							captureImage.color = Color.black;
						}
					}
				}
				else
				{
					captureImage.texture = this.data.Texture;
					captureImage.color = Color.white;
				}

				//セーブデータタイトル
				SetText(this.data.Title);

				//セーブデータの日付
				SetTextDate(UtageToolKit.DateToStringJp(this.data.Date));

				//ボタンを有効にする
				if (this.button != null)
				{
					this.button.interactable = true;
				}
				// Money and date are filled only for saved slots; an empty slot blanks them below.
				RefreshCustomParams();
			}
			else
			{
				//空き
				SetText(this.textEmpty);
				SetTextDate("");
				SetMoneyText("");
				SetCustomDateText("");
				if (this.button != null)
				{
					this.button.interactable = true;
				}
			}

			if (this.data.Type == AdvSaveData.SaveDataType.Auto)
			{
				// Auto slots replace the number label with formatNoAuto, formatted with no
				// arguments.
				SetTextNo(string.Format(formatNoAuto));

				if (isSave && this.button != null)
				{
					this.button.interactable = true;
				}
			}

			ApplySlogBgSprite(this.data.IsSaved);
			OnRefresh.Invoke();
		}
		/// <summary>
		/// Forces sprite-swap transitions. Highlighted and disabled use the normal sprite, while
		/// selected and pressed use the enter sprite, so hovering alone shows no change. A null
		/// normal sprite leaves the image's current sprite in place but still goes into the state.
		/// </summary>
		void ApplySlogBgSprite(bool isSaved)
		{
			if (slogBg == null) return;

			slogBg.transition = Selectable.Transition.SpriteSwap;

			Image image = slogBg.image;
			SpriteState state = slogBg.spriteState;

			Sprite normalSprite =
				isSaved ? slogBgisSpriteSaved : slogBgSprite;

			Sprite enterSprite =
				isSaved ? slogBgisSpriteSavedEnter : slogBgSpriteEnter;

			if (image != null && normalSprite != null)
			{
				image.sprite = normalSprite;
			}

			state.highlightedSprite = normalSprite;
			state.selectedSprite = enterSprite;
			state.pressedSprite = enterSprite;
			state.disabledSprite = normalSprite;

			slogBg.spriteState = state;

			//Sprite適用後の次フレームで、マウスフォーカスを受け付けない場合は通常画像に戻す
			StartCoroutine(CoResetSlogBgSpriteNextFrame(normalSprite));
		}

		IEnumerator CoResetSlogBgSpriteNextFrame(Sprite normalSprite)
		{
			yield return null;

			if (slogBg == null) yield break;

			if (!InputActionManager.CanAcceptMouseFocus)
			{
				Image image = slogBg.image;

				if (image != null && normalSprite != null)
				{
					image.sprite = normalSprite;
				}
			}
		}

		void RefreshCustomParams()
		{
			// The owner is found on a parent as the base view type, so the custom view also
			// matches. Without an owner or its engine, both fields are blanked.
			UtageUguiSaveLoad owner = this.GetComponentInParent<UtageUguiSaveLoad>();
			if (owner == null || owner.Engine == null)
			{
				SetMoneyText("");
				SetCustomDateText("");
				return;
			}

			AdvParamManager paramManager = this.Data.ReadParam(owner.Engine);
			if (paramManager == null)
			{
				SetMoneyText("");
				SetCustomDateText("");
				return;
			}

			int money = GetParamAsInt(paramManager, moneyParamName, 0);
			int month = GetParamAsInt(paramManager, monthParamName, 0);
			int week = GetParamAsInt(paramManager, weekParamName, 0);

			// N0 groups digits by the current culture with no decimals; for example, 1234567
			// becomes 1,234,567 plus the localized unit. Zero or a negative amount shows nothing.
			SetMoneyText(money > 0 ? money.ToString("N0") + LanguageManagerBase.Instance.LocalizeText("MoneyUnit") : "");

			// Both values zero means no date is shown. Otherwise month 4 and week 2 give 4, the
			// Month text, 2 and the Week text, joined without spaces.
			if (month == 0 && week == 0)
			{
				SetCustomDateText("");
				return;
			}

			string monthText = LanguageManagerBase.Instance.LocalizeText("Month");
			string weekText = LanguageManagerBase.Instance.LocalizeText("Week");

			SetCustomDateText($"{month}{monthText}{week}{weekText}");
		}

		int GetParamAsInt(AdvParamManager paramManager, string paramName, int defaultValue = 0)
		{
			if (paramManager == null || string.IsNullOrEmpty(paramName))
			{
				return defaultValue;
			}

			try
			{
				return paramManager.GetParameterInt(paramName);
			}
			catch
			{
				return defaultValue;
			}
		}

		string GetParamAsString(AdvParamManager paramManager, string paramName, string defaultValue = "")
		{
			if (paramManager == null || string.IsNullOrEmpty(paramName))
			{
				return defaultValue;
			}

			try
			{
				return paramManager.GetParameterString(paramName);
			}
			catch
			{
				return defaultValue;
			}
		}

		void SetMoneyText(string str)
		{
			if (DataMoney != null)
			{
				DataMoney.text = str;
			}
		}

		void SetCustomDateText(string str)
		{
			if (DataDate != null)
			{
				DataDate.text = str;
			}
		}
	}
}
