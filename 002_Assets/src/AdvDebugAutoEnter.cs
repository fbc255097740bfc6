/*
 * Chooses between two debug start-up paths once Awake has found the engine. With autoStartGame
 * off, the Start coroutine deactivates the title every frame for titleHideGuardSeconds of unscaled
 * time, stops the playing BGM once, then hides the title a final time. With it on, it polls each
 * frame for a non-loading engine and an active title, waits delayAfterTitle real seconds, calls
 * the title's OnTapStart by reflection and sets Entered. If no title appears within timeout
 * seconds, it logs a warning instead.
 */
using System.Collections;
using System.Reflection;
using UnityEngine;
using Utage;

/// <summary>
/// エディタ・デバッグビルド専用の自動開始補助（オプション）。
///   autoStartGame が ON：タイトル画面（UtageUguiTitle）を検知して「はじめから」を実行（シーン M1 = オープニングを再生）
///   autoStartGame が OFF：一定時間タイトルを閉じ続け、起動時の BGM を停止して待機
/// </summary>
public class AdvDebugAutoEnter : MonoBehaviour
{
	[Tooltip("未指定ならシーン内の AdvEngine を自動検索")]
	[SerializeField] AdvEngine engine;

	[Tooltip("ON にすると起動時に自動で「はじめから」を実行し、オープニング(M1)を再生します。何も再生せず待機したい場合は OFF のままにします。")]
	[SerializeField] bool autoStartGame;

	[Tooltip("タイトル表示を検知してから自動開始するまでの待ち時間(秒)")]
	[SerializeField] float delayAfterTitle = 0.5f;

	/// <summary>
	/// Seconds of unscaled time the auto-start path polls for the title before giving up.
	/// </summary>
	[SerializeField] float timeout = 30f;

	[Tooltip("autoStartGame が OFF のとき、この秒数の間はタイトルが開いても閉じ続ける（何も再生せず待機）。")]
	[SerializeField] float titleHideGuardSeconds = 6f;

	/// <summary>自動開始の発火を確認したらここを true にする</summary>
	public bool Entered { get; private set; }

	void Awake()
	{
		if( engine == null ) {
			engine = FindFirstObjectByType<AdvEngine>();
		}
	}

	IEnumerator Start()
	{
		if( !autoStartGame ) {
			float guardElapsed = 0f;
			bool bgmStopped = false;
			while( guardElapsed < titleHideGuardSeconds ) {
				HideTitle();
				if( !bgmStopped ) {
					bgmStopped = TryStopBootBgm();
				}
				// Unscaled time keeps the guard counting even when Time.timeScale is 0.
				guardElapsed += Time.unscaledDeltaTime;
				yield return null;
			}
			HideTitle();
			if( !bgmStopped ) {
				TryStopBootBgm();
			}
			yield break;
		}

		float t = 0f;
		while( t < timeout ) {
			if( engine != null && !engine.IsLoading ) {
				var title = FindTitle();
				// activeInHierarchy requires the title to actually be visible, so an active title
				// under an inactive parent does not trigger the start.
				if( title != null && title.gameObject.activeInHierarchy ) {
					yield return new WaitForSecondsRealtime( delayAfterTitle );
					InvokeStart( title );
					Entered = true;
					yield break;
				}
			}
			t += Time.unscaledDeltaTime;
			yield return null;
		}
		Debug.LogWarning( "[AdvDebugAutoEnter] タイトルを検知できず、自動開始を行いませんでした。" );
	}

	/// <summary>シーン内のタイトルを検索（非アクティブも含む）</summary>
	static UtageUguiTitle FindTitle()
	{
		return FindFirstObjectByType<UtageUguiTitle>( FindObjectsInactive.Include );
	}

	/// <summary>タイトルが表示されていれば閉じる</summary>
	void HideTitle()
	{
		var title = FindTitle();
		// activeSelf is checked here, so the title is switched off even while a parent hides it.
		if( title != null && title.gameObject.activeSelf ) {
			title.gameObject.SetActive( false );
		}
	}

	/// <summary>起動時に鳴っている BGM を停止。停止できたら true</summary>
	bool TryStopBootBgm()
	{
		var soundManager = SoundManager.GetInstance();
		if( soundManager == null ) {
			return false;
		}
		// Returning false when nothing is playing makes the guard loop retry each frame until the
		// boot BGM starts.
		if( !soundManager.IsPlayingBgm() ) {
			return false;
		}
		soundManager.StopBgm( 0f );
		return true;
	}

	/// <summary>「はじめから」と同等の処理（タイトルから再生開始する一般的な実装に合わせる）</summary>
	static void InvokeStart( UtageUguiTitle title )
	{
		MethodInfo m = null;
		// DeclaredOnly limits each lookup to one type's own members, so the loop walks up the base
		// types and keeps the most-derived match, including a private one.
		for( var type = title.GetType(); type != null && m == null; type = type.BaseType ) {
			m = type.GetMethod( "OnTapStart",
				BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic );
		}
		if( m != null ) {
			m.Invoke( title, null );
		} else {
			Debug.LogWarning( "[AdvDebugAutoEnter] OnTapStart が見つかりませんでした。" );
		}
	}
}
