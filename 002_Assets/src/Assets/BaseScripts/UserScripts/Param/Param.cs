using System;
using UnityEngine;
using System.Runtime.Serialization.Formatters.Binary;
namespace UserScripts
{
    /// <summary>
    /// Holds no logic of its own; it only gathers the parameter groups as serialized public fields,
    /// so Unity saves them with the component and other scripts reach them through one object.
    /// </summary>
    public class Param : MonoBehaviour
    {
        /// <summary>
        /// システム情報ポインタ
        /// </summary>
        [SerializeField] public SystemParam system;
        /// <summary>
        /// マネージャ情報ポインタ
        /// </summary>
        [SerializeField] public ManageParam manage;
        /// <summary>
        /// ユーザステータス情報ポインタ
        /// </summary>
        [SerializeField] public StatusParam status;
        /// <summary>
        /// ヒロイン情報ポインタ
        /// </summary>
        [SerializeField] public HeroineParam heroine;
        /// <summary>
        /// SLG情報ポインタ
        /// </summary>
        [SerializeField] public SlgParam slg;
        /// <summary>
        /// サークル情報ポインタ
        /// </summary>
        [SerializeField] public ClubParam club;
        /// <summary>
        /// 各種XMLデータ
        /// </summary>
        [SerializeField] public ParamTbl tbl;
    }
}
