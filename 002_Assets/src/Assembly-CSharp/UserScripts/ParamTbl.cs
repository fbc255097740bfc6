/*
 * Reads and writes rows of the adventure engine's structured parameter tables held in
 * Engine.Param.StructTbl, such as missions, heroines, items, jobs, talks, schedules and manuals.
 * Readers fetch a table by its "Name{}" key through TryGetTbl, walk its row dictionary, and copy
 * cells into plain structs with the tolerant GetStr/GetInt/GetFloat/GetBool helpers, which unwrap
 * each cell by reflection. Writers locate the row and the real column header, then call
 * TrySetParameter on a "Table[rowKey].Column" path. Mission rows also move through statuses: Cond
 * and completion expressions are evaluated against engine parameters, and rows that are achieved
 * and complete get a new Status with ShowFlg cleared.
 */
using System;
using System.Linq;
using System.Text;
using System.Globalization;
using System.Reflection;
using System.Collections.Generic;
using Utage;
using UtageExtensions;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UserScripts
{
    /// <summary>
    /// Allows only one ParamTbl per GameObject. The component keeps no copy of any table: every
    /// getter re-reads the live StructTbl and every setter writes straight back through
    /// Engine.Param, so results reflect the table contents at the moment of the call.
    /// </summary>
    [DisallowMultipleComponent]
    [AddComponentMenu("UtageCustom/ParamTbl")]
    public class ParamTbl : MonoBehaviour
    {

        // ===== テーブルデータ取得メソッド =====

        public void DebugDumpMission(string label)
        {
            // Logs one line per mission row plus unread totals, and writes nothing. It skips
            // RefreshMissionStatus, so rows that are Achieved and complete still show their old
            // Status here. Calling it before and after GetMissionData shows what the refresh
            // changed. A missing table, or a null table or row dictionary, only logs a warning.
            if (!TryGetTbl(Table.Mission, out var tbl) || tbl == null || tbl.Tbl == null)
            {
                Debug.LogWarning($"[MissionDebug] {label} : Mission table not found.");
                return;
            }

            Debug.Log($"========== [MissionDebug] {label} ==========");

            int unread0 = 0;
            int unread1 = 0;

            foreach (var kv in tbl.Tbl)
            {
                var indexKey = kv.Key;
                var row = kv.Value;
                if (row == null) continue;

                var data = CreateMissionData(row);

                // Uses the same visibility test as GetMissionDataInternal: Cond must hold and, in
                // a trial runtime, the row must be flagged Trial.
                bool condOk = IsMissionCondTrue(data) && IsMissionTrialVisible(data);
                bool completed = IsMissionCompleted(data);
                // The unread rule matches the marker branch of CheckMission: the row is visible,
                // ShowFlg is still false, and Status is Unachieved or Achieved. Completed rows
                // never count. Example: Status Achieved with ShowFlg false adds one to unread1.
                bool unread = condOk && !data.ShowFlg && (data.Status == (int)MissionStatus.Unachieved || data.Status == (int)MissionStatus.Achieved);

                if (unread && data.Status == (int)MissionStatus.Unachieved) unread0++;
                if (unread && data.Status == (int)MissionStatus.Achieved) unread1++;

                Debug.Log(
                    $"[MissionDebug] key={indexKey}, Id={data.Id}, " +
                    $"Status={data.Status}, " +
                    $"ShowFlg={data.ShowFlg}, " +
                    $"Cond={condOk}, " +
                    $"Completed={completed}, " +
                    $"Unread={unread}, " +
                    $"CompleteParam={data.CompleteParam}, " +
                    $"CompleteCond={data.CompleteCond}"
                    
                );
            }

            Debug.Log($"[MissionDebug] {label} unread0={unread0}, unread1={unread1}, total={unread0 + unread1}");
        }

        /// <summary>
        /// Refreshes first so that newly complete missions have already moved to their next Status,
        /// then filters the visible list. A negative status returns the whole visible list
        /// unfiltered. Any other value keeps only rows whose Status equals it exactly, so a value
        /// no row holds returns an empty list.
        /// </summary>
        public List<MissionData> GetMissionDataByStatus(int status)
        {
            // ★表示前に、達成済みになったミッションを完了状態へ反映
            RefreshMissionStatus();

            // The table is read again after the refresh, so the list carries the Status and
            // ShowFlg values just written rather than the values seen before the refresh.
            var result = GetMissionDataInternal();
            if (status < 0) return result;
            return result.FindAll(x => x.Status == status);
        }
        /// <summary>
        /// Builds one MissionData per non-null row that passes both the Cond expression and trial
        /// visibility, in the row dictionary's enumeration order. It never writes, which lets
        /// GetMissionUnreadCountNoRefresh use it without advancing any statuses.
        /// </summary>
        private List<MissionData> GetMissionDataInternal()
        {
            var result = new List<MissionData>();
            // A missing Mission table yields an empty list rather than null, so callers can
            // iterate the result without a check.
            if (!TryGetTbl(Table.Mission, out var tbl)) return result;
            foreach (var kv in tbl.Tbl)
            {
                var row = kv.Value;
                if (row == null) continue;
                var data = CreateMissionData(row);
                if (!IsMissionCondTrue(data)) continue;
                if (!IsMissionTrialVisible(data)) continue;
                
                result.Add(data);
            }
            return result;
        }

        /// <summary>
        /// Advances every visible mission that is Achieved and whose CompleteParam now satisfies
        /// CompleteCond. A ResultExe of "Map" or "Scenario" moves it to Completed. Any other value,
        /// including empty, moves it back to Unachieved so it can be achieved again. Rows in other
        /// states, and rows not yet complete, are left unchanged.
        /// </summary>
        public void RefreshMissionStatus()
        {
            if (!TryGetTbl(Table.Mission, out var tbl)) return;

            foreach (var kv in tbl.Tbl)
            {
                var indexKey = kv.Key;
                var row = kv.Value;
                if (row == null) continue;

                var data = CreateMissionData(row);
                if (!IsMissionCondTrue(data)) continue;
                if (!IsMissionTrialVisible(data)) continue;

                // Both halves of the test are needed. An Unachieved row whose expression already
                // holds is not touched here, and an Achieved row whose expression no longer holds
                // keeps its Achieved Status.
                if (data.Status == (int)MissionStatus.Achieved && IsMissionCompleted(data))
                {
                    int nextStatus;
                    // This switch compares case-sensitively, so "map" takes the default branch
                    // here. CheckMission compares the same two words ignoring case. The two paths
                    // agree only when the sheet uses exactly "Map" or "Scenario".
                    switch (data.ResultExe)
                    {
                        case "Map":
                        case "Scenario":
                            nextStatus = (int)MissionStatus.Completed;
                            break;
                        default:
                            nextStatus = (int)MissionStatus.Unachieved;
                            break;
                    }

                    // SetMissionStatusByIndexKey already clears ShowFlg when its write succeeds.
                    // The next line clears ShowFlg again, so the row is marked unseen even when
                    // the Status write reports failure.
                    SetMissionStatusByIndexKey(indexKey, nextStatus);
                    SetMissionShowFlgByIndexKey(indexKey, false);
                }
            }
        }
        /// <summary>
        /// Counts visible missions whose ShowFlg is false and whose Status equals the given value
        /// exactly. No refresh runs first, so a row that is Achieved and complete is still counted
        /// under Achieved until RefreshMissionStatus or CheckMission advances it.
        /// </summary>
        public int GetMissionUnreadCount(int status)
        {
            int count = 0;

            if (!TryGetTbl(Table.Mission, out var tbl)) return 0;

            foreach (var kv in tbl.Tbl)
            {
                var data = CreateMissionData(kv.Value);

                bool condOk = IsMissionCondTrue(data) && IsMissionTrialVisible(data);
                if (!condOk) continue;
                if (data.ShowFlg) continue;
                if (data.Status != status) continue;

                count++;
            }

            return count;
        }

        /// <summary>
        /// Gives the same count as GetMissionUnreadCount but builds it from
        /// GetMissionDataInternal's list, which also skips null rows. Neither variant writes to the
        /// table.
        /// </summary>
        private int GetMissionUnreadCountNoRefresh(int status)
        {
            int count = 0;
            var list = GetMissionDataInternal();

            foreach (var data in list)
            {
                if (data.Status != status) continue;
                if (data.ShowFlg) continue;
                count++;
            }

            return count;
        }

        /// <summary>
        /// Answers whether any visible mission is unseen and in Unachieved or Achieved state, and
        /// advances finished missions along the way. Rows advanced during this call are skipped for
        /// the answer, so they can only raise the result on a later call. The loop returns at the
        /// first unseen match, so rows after it are not advanced in that call; RefreshMissionStatus
        /// covers the whole table.
        /// </summary>
        public bool CheckMission()
        {
            if (!TryGetTbl(Table.Mission, out var tbl) || tbl == null || tbl.Tbl == null)
                return false;

            foreach (var kv in tbl.Tbl)
            {
                var indexKey = kv.Key;
                var row = kv.Value;
                if (row == null) continue;

                var data = CreateMissionData(row);

                bool condOk = IsMissionCondTrue(data) && IsMissionTrialVisible(data);
                if (!condOk) continue;

                // 条件達成していて、まだ Status を切り替えていないものがあれば
                // 内部的に Status を進める
                if (data.Status == (int)MissionStatus.Achieved && IsMissionCompleted(data))
                {
                    // Worked example: a ResultExe of "scenario" or "MAP" gives Completed, while
                    // "Item" or empty gives Unachieved. Only these two words, in any letter case,
                    // lead to Completed.
                    int nextStatus = string.Equals(data.ResultExe, "Map", StringComparison.OrdinalIgnoreCase)
                        || string.Equals(data.ResultExe, "Scenario", StringComparison.OrdinalIgnoreCase)
                        ? (int)MissionStatus.Completed
                        : (int)MissionStatus.Unachieved;

                    SetMissionStatusByIndexKey(indexKey, nextStatus);
                    SetMissionShowFlgByIndexKey(indexKey, false);

                    // The data read for this row is now out of date after the write, so the row is
                    // not tested further in this pass.
                    continue;
                }


                // A ShowFlg of true means the row has already been seen in its current state, so
                // it never counts toward the result.
                if (data.ShowFlg) continue;

                // Result待ち(0) / 達成済み(1) は赤丸対象
                if (data.Status == (int)MissionStatus.Unachieved ||
                    data.Status == (int)MissionStatus.Achieved)
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Marks visible missions with the given Status as seen by writing true into ShowFlg. It
        /// returns true only if at least one row was written and no eligible row failed. No matches
        /// gives false, and a single missing column or rejected write also gives false, even though
        /// other rows were written. Rows whose ShowFlg is already true are neither counted nor
        /// rewritten.
        /// </summary>
        public bool SetMissionShowFlg(int status)
        {
            if (Engine == null || Engine.Param == null)
            {
                Debug.LogWarning("[MissionDebug] Engine/Param is null");
                return false;
            }

            if (!TryGetTbl(Table.Mission, out var tbl) || tbl == null || tbl.Tbl == null)
            {
                Debug.LogWarning("[MissionDebug] Mission table not found");
                return false;
            }

            // isChanged records that some write happened, and allOk records that no eligible row
            // failed. The result is true only when both hold.
            bool isChanged = false;
            bool allOk = true;

            foreach (var kv in tbl.Tbl)
            {
                var indexKey = kv.Key;
                var row = kv.Value;
                if (row == null) continue;

                var data = CreateMissionData(row);

                // 条件に合わない項目は、何もしない
                if (!IsMissionCondTrue(data)) continue;
                if (!IsMissionTrialVisible(data)) continue;

                if (data.Status == status && !data.ShowFlg)
                {
                    // The sheet header may differ from "ShowFlg" in spacing or letter case, so the
                    // real key is looked up for each row before the path is built.
                    if (!FindActualColumnKey(row, Cols.ShowFlg, out var showFlgKey))
                    {
                        allOk = false;
                        continue;
                    }

                    // Table.Mission with its "{}" removed gives "Mission", so row key "3" and
                    // header "ShowFlg" produce "Mission[3].ShowFlg".
                    string path = $"{Table.Mission.Replace("{}", "")}[{indexKey}].{showFlgKey}";
                    bool ok = Engine.Param.TrySetParameter(path, true);

                    // 再取得して確認
                    CreateMissionData(row);

                    if (!ok)
                    {
                        allOk = false;
                        continue;
                    }

                    isChanged = true;
                }
            }

            // Example: with three eligible rows, where two are written and one lacks the column,
            // the method returns false although two flags changed.
            return isChanged && allOk;
        }

        /// <summary>
        /// Computes a progress pair for display, using the same two branches as
        /// EvaluateMissionCompleted. Both outputs stay 0 when either expression is blank or "None",
        /// when CompleteCond is neither a bool literal nor a number, or when the bool-branch
        /// parameter cannot be evaluated.
        /// </summary>
        public void GetMissionProgress(
            MissionData data,
            out float current,
            out float max)
        {
            current = 0f;
            max = 0f;

            string compParam = data.CompleteParam;
            string compCond = data.CompleteCond;

            if (IsNoneOrEmpty(compParam) || IsNoneOrEmpty(compCond))
                return;

            // ---------------------------------------
            // bool条件
            // ---------------------------------------
            if (TryEvaluateConditionAsBool(compCond, out bool targetBool))
            {
                // Bool missions report either 0 of 1 or 1 of 1. If the parameter side cannot be
                // turned into a bool, both outputs stay 0 and the float branch is not tried.
                if (TryEvaluateParamAsBool(compParam, out bool currentBool))
                {
                    current = (currentBool == targetBool) ? 1f : 0f;
                    max = 1f;
                }
                return;
            }

            // ---------------------------------------
            // float条件
            // ---------------------------------------
            if (TryEvaluateConditionAsFloat(compCond, out float targetValue))
            {
                // Param式そのものが数値/演算なら Progress として扱う
                if (TryEvaluateParamProgress(compParam, targetValue, out float progressValue, out float maxValue))
                {
                    // Current is clamped into the range 0 to max. Example: CompleteCond "5" and
                    // CompleteParam "A && B" with A = 7 and B = 3 give a minimum of 3, so the
                    // display shows 3 of 5. A single operand at 8 gives 5 of 5.
                    current = Mathf.Clamp(progressValue, 0f, maxValue);
                    max = maxValue;
                    return;
                }

                // 式が数値として扱えない場合は安全側
                current = 0f;
                // When the parameter expression fails, max still shows the target and current
                // shows 0, so the display reads 0 of target. A negative target becomes a max of 0.
                max = Mathf.Max(0f, targetValue);
            }
        }

        /// <summary>
        /// Reads the engine flag "system_trial". A missing engine, or any exception from the
        /// lookup, is treated as the full runtime, which makes every mission trial-visible.
        /// </summary>
        private bool IsTrialRuntime()
        {
            if (Engine == null || Engine.Param == null) return false;
            try { return Engine.Param.GetParameterBoolean("system_trial"); }
            catch { return false; }
        }

        /// <summary>
        /// In the full runtime every mission passes. In a trial runtime only rows whose Trial cell
        /// reads true pass.
        /// </summary>
        public bool IsMissionTrialVisible(MissionData data)
        {
            return !IsTrialRuntime() || data.Trial;
        }

        /// <summary>
        /// Decides whether a mission is visible yet. A missing engine and a blank Cond both count
        /// as true, so rows show by default. An expression that throws counts as false and logs a
        /// warning. EvaluateItemCondition treats a blank condition the opposite way, as false.
        /// </summary>
        public bool IsMissionCondTrue(MissionData data)
        {
            // Without an engine every mission counts as visible here, while the completion checks
            // return false because their operands cannot be evaluated.
            if (Engine == null || Engine.Param == null)
                return true;

            if (string.IsNullOrWhiteSpace(data.Cond))
                return true;

            try
            {
                return Engine.Param.CalcExpressionBoolean(data.Cond);
            }
            catch (Exception e)
            {
                Debug.LogWarning($"[ParamTbl] Mission Cond 評価失敗 Id={data.Id}, Cond=\"{data.Cond}\" : {e.Message}");
                return false;
            }
        }

        /// <summary>
        /// Wraps the evaluation so that any exception yields false with a warning. The mission
        /// loops call it per row and rely on it not stopping them on one bad row.
        /// </summary>
        public bool IsMissionCompleted(MissionData data)
        {
            try
            {
                return EvaluateMissionCompleted(data);
            }
            catch (Exception e)
            {
                Debug.LogWarning($"[ParamTbl] IsMissionCompleted failed. Id={data.Id}, CompleteParam={data.CompleteParam}, CompleteCond={data.CompleteCond}, Error={e.Message}");
                return false;
            }
        }

        /// <summary>
        /// Chooses the comparison from the CompleteCond text. A bool literal compares the
        /// truthiness of CompleteParam with it. A number treats CompleteParam as one or more
        /// numeric operands that must reach that number. The bool test runs first, and "1" is
        /// treated as a number here, not as true.
        /// </summary>
        private bool EvaluateMissionCompleted(MissionData data)
        {
            string paramExp = data.CompleteParam;
            string condExp = data.CompleteCond;

            // Writing "None" in either column, in any letter case, or leaving it blank, means the
            // mission never completes on its own.
            if (IsNoneOrEmpty(paramExp) || IsNoneOrEmpty(condExp))
                return false;

            // ------------------------------------------------------------
            // CompleteCond が bool の場合
            // 例: true / false
            // 判定: CompleteParam の式が truthy に評価できるか
            // ------------------------------------------------------------
            if (TryEvaluateConditionAsBool(condExp, out var targetBool))
            {
                if (!TryEvaluateParamAsBool(paramExp, out var actualBool))
                    return false;

                // Example: CompleteCond "false" completes when CompleteParam evaluates to 0, false
                // or "0". If the operand cannot be evaluated, the method returns false instead.
                return actualBool == targetBool;
            }

            // ------------------------------------------------------------
            // CompleteCond が float の場合
            // 例: 0.5 / 1 / 3600 / 900, etc
            // 判定: CompleteParam の式を右辺式に従って判定
            //
            // &&: 全部が必要
            // ||: どれか1つでもいい
            // ------------------------------------------------------------
            if (TryEvaluateConditionAsFloat(condExp, out var targetValue))
            {
                // Example: CompleteCond "3600" with CompleteParam "play_time" completes once that
                // parameter is 3600 or more. An operand that fails to evaluate leaves the mission
                // incomplete.
                if (!TryEvaluateParamAsThreshold(
                        paramExp,
                        targetValue,
                        out float progressValue,
                        out bool completed))
                    return false;

                return completed;
            }

            // Any other CompleteCond text, such as an expression, leaves the mission incomplete.
            return false;
        }
        
        /// <summary>
        /// Writes the Status cell of the row found by its dictionary key, not by its Id column; the
        /// callers here pass kv.Key from the Mission table. On success it also resets ShowFlg to
        /// false, so the new state is treated as unseen.
        /// </summary>
        private bool SetMissionStatusByIndexKey(string indexKey, int value)
        {
            if (string.IsNullOrEmpty(indexKey)) return false;
            if (Engine == null || Engine.Param == null) return false;
            if (!TryGetTbl(Table.Mission, out var tbl)) return false;
            // The key must exist exactly as given in the row dictionary. An Id value that is not
            // also a row key fails here.
            if (!tbl.Tbl.TryGetValue(indexKey, out var row) || row == null) return false;

            if (!FindActualColumnKey(row, Cols.Status, out var statusKey))
                return false;

            string tableKey = Table.Mission.Replace("{}", "");
            string path = $"{tableKey}[{indexKey}].{statusKey}";
            bool ok = Engine.Param.TrySetParameter(path, value);

            if (ok)
            {
                // Status変更時は、通知フラグも常にfalseへ戻す
                SetMissionShowFlgByIndexKey(indexKey, false);
            }

            return ok;
        }

        /// <summary>
        /// Uses the same lookup as SetMissionStatusByIndexKey but writes only ShowFlg and never
        /// touches Status. It returns false when the key, row or column is missing, or when the
        /// engine rejects the write.
        /// </summary>
        private bool SetMissionShowFlgByIndexKey(string indexKey, bool value)
        {
            if (string.IsNullOrEmpty(indexKey)) return false;
            if (Engine == null || Engine.Param == null) return false;
            if (!TryGetTbl(Table.Mission, out var tbl)) return false;
            if (!tbl.Tbl.TryGetValue(indexKey, out var row) || row == null) return false;

            if (!FindActualColumnKey(row, Cols.ShowFlg, out var showFlgKey))
                return false;

            string tableKey = Table.Mission.Replace("{}", "");
            string path = $"{tableKey}[{indexKey}].{showFlgKey}";
            return Engine.Param.TrySetParameter(path, value);
        }
        /// <summary>
        /// Treats blank text and the word None, in any case and with surrounding spaces, as absent.
        /// Example: " none " returns true, and "NoneX" returns false.
        /// </summary>
        private bool IsNoneOrEmpty(string s)
        {
            if (string.IsNullOrWhiteSpace(s)) return true;
            return string.Equals(s.Trim(), "None", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Recognises only the literals true and false, in any case after trimming. The return
        /// value says whether a literal was found, and the out value says which one. "1", "yes" or
        /// an expression return false, so the float branch can be tried next.
        /// </summary>
        private bool TryEvaluateConditionAsBool(string exp, out bool value)
        {
            value = false;

            if (string.IsNullOrWhiteSpace(exp))
                return false;

            var trimmed = exp.Trim();
            if (string.Equals(trimmed, "true", StringComparison.OrdinalIgnoreCase))
            {
                value = true;
                return true;
            }

            if (string.Equals(trimmed, "false", StringComparison.OrdinalIgnoreCase))
            {
                value = false;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Parses the threshold with the invariant culture first and the device culture second.
        /// "0.5" succeeds on the first attempt. "0,5" fails the first attempt, because
        /// NumberStyles.Float does not allow a group separator. It succeeds on the second attempt
        /// only where the current culture uses a comma as its decimal mark.
        /// </summary>
        private bool TryEvaluateConditionAsFloat(string exp, out float value)
        {
            value = 0f;

            if (string.IsNullOrWhiteSpace(exp))
                return false;

            return float.TryParse(exp.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value)
                || float.TryParse(exp.Trim(), NumberStyles.Float, CultureInfo.CurrentCulture, out value);
        }

        /// <summary>
        /// Turns the parameter side into a single bool. A return of false means it could not be
        /// evaluated, and only then is the out value meaningless. &amp;&amp; is checked before ||,
        /// so "a &amp;&amp; b || c" splits into "a" and "b || c", and the second part is passed
        /// whole to the engine's expression evaluator.
        /// </summary>
        private bool TryEvaluateParamAsBool(string paramExp, out bool result)
        {
            result = false;

            if (string.IsNullOrWhiteSpace(paramExp))
                return false;

            // ------------------------------------------------------------
            // && / || を含む場合、bool式として両辺を評価する
            // 両辺とも truthy 判定に寄せる
            // ------------------------------------------------------------
            if (ContainsLogicalAnd(paramExp))
            {
                // Text made only of operators, such as "&&", splits into no parts and counts as
                // unevaluable.
                var parts = SplitByOperator(paramExp, "&&");
                if (parts.Length == 0) return false;

                foreach (var part in parts)
                {
                    if (!TryEvaluateOperandTruthy(part.Trim(), out var ok))
                        return false;

                    // The first false part settles the result as false, and later parts are never
                    // evaluated, so a broken part after it does not make the call fail.
                    if (!ok)
                    {
                        result = false;
                        return true;
                    }
                }

                result = true;
                return true;
            }

            // Parts are evaluated in order until one is truthy, and every part before it must
            // evaluate or the whole call fails. Example: "x || y" with x = 0 and y = 1 returns
            // true, with a result of true.
            if (ContainsLogicalOr(paramExp))
            {
                var parts = SplitByOperator(paramExp, "||");
                if (parts.Length == 0) return false;

                bool any = false;
                foreach (var part in parts)
                {
                    if (!TryEvaluateOperandTruthy(part.Trim(), out var ok))
                        return false;

                    if (ok)
                    {
                        any = true;
                        break;
                    }
                }

                result = any;
                return true;
            }

            // 単純式
            return TryEvaluateOperandTruthy(paramExp.Trim(), out result);
        }

        /// <summary>
        /// Decides whether the numeric operands reach targetValue and reports a progress figure.
        /// Every comparison is operand &gt;= target: &amp;&amp; needs all parts to pass and ||
        /// needs one. A part that cannot be evaluated as a number makes the whole call return
        /// false, which EvaluateMissionCompleted reads as incomplete.
        /// </summary>
        private bool TryEvaluateParamAsThreshold(
            string paramExp,
            float targetValue,
            out float progressValue,
            out bool completed)
        {
            progressValue = 0f;
            completed = false;

            if (string.IsNullOrWhiteSpace(paramExp))
                return false;

            // ------------------------------------------------------------
            // && の場合は全部必要
            // 判定: 全て >= targetValue
            // ------------------------------------------------------------
            if (ContainsLogicalAnd(paramExp))
            {
                var parts = SplitByOperator(paramExp, "&&");
                if (parts.Length == 0) return false;

                // Tracks the smallest part seen so far. It becomes the progress value only when
                // every part passes.
                float minValue = float.MaxValue;

                foreach (var part in parts)
                {
                    if (!TryEvaluateOperandFloat(part.Trim(), out var v))
                        return false;

                    if (v < minValue)
                        minValue = v;

                    // Example: "A && B" with target 5, A = 7 and B = 3. A passes, then B stops the
                    // loop, giving progress 3 and completed false. Parts after the failing one are
                    // not evaluated.
                    if (v < targetValue)
                    {
                        progressValue = v; // 未達成でも実値寄り
                        completed = false;
                        return true;
                    }
                }

                // All parts passed, so progress is the weakest part, which is at least the target.
                progressValue = (minValue == float.MaxValue) ? 0f : minValue;
                completed = true;
                return true;
            }

            // ------------------------------------------------------------
            // || の場合はどれか1つでもいい
            // 判定: いずれか >= targetValue
            // ------------------------------------------------------------
            if (ContainsLogicalOr(paramExp))
            {
                var parts = SplitByOperator(paramExp, "||");
                if (parts.Length == 0) return false;

                // Starts below any real value, so the first part always becomes the maximum.
                float maxValue = float.MinValue;
                bool anyEvaluated = false;

                foreach (var part in parts)
                {
                    if (!TryEvaluateOperandFloat(part.Trim(), out var v))
                        return false;

                    anyEvaluated = true;

                    if (v > maxValue)
                        maxValue = v;

                    // The first part to reach the target wins, and its value becomes progress even
                    // if a later part is larger. Example: "A || B" with target 5, A = 6 and B = 9
                    // gives progress 6.
                    if (v >= targetValue)
                    {
                        progressValue = v;
                        completed = true;
                        return true;
                    }
                }

                if (!anyEvaluated)
                    return false;

                // No part reached the target, so progress is the best of them. Example: target 5
                // with A = 2 and B = 4 gives progress 4 and completed false.
                progressValue = maxValue;
                completed = false;
                return true;
            }

            // ------------------------------------------------------------
            // 単純式
            // 判定: 式結果 >= targetValue
            // ------------------------------------------------------------
            if (!TryEvaluateOperandFloat(paramExp.Trim(), out var value))
                return false;

            progressValue = value;
            // For a single operand, the mission completes when its value is at least the target,
            // so 5 against 5 completes and 4.99 does not.
            completed = (value >= targetValue);
            return true;
        }
        /// <summary>
        /// Progress-only counterpart of TryEvaluateParamAsThreshold. Every part is evaluated with
        /// no early exit; &amp;&amp; reports the smallest value and || the largest. maxValue is set
        /// from the target before any validation, so it holds max(0, target) even when the method
        /// returns false.
        /// </summary>
        private bool TryEvaluateParamProgress(
            string paramExp,
            float targetValue,
            out float progressValue,
            out float maxValue)
        {
            progressValue = 0f;
            maxValue = Mathf.Max(0f, targetValue);

            if (string.IsNullOrWhiteSpace(paramExp))
                return false;

            // ------------------------------------------------------------
            // && の場合は全部評価し、最小値を進捗として採用
            // 例:
            //   A >= 5 && B >= 3
            //   -> current = min(A, B), max = 5
            // ------------------------------------------------------------
            if (ContainsLogicalAnd(paramExp))
            {
                // Uses the same plain-text split as the completion check, so the two agree on what
                // counts as a part.
                var parts = SplitByOperator(paramExp, "&&");
                if (parts.Length == 0) return false;

                float minValue = float.MaxValue;

                foreach (var part in parts)
                {
                    if (!TryEvaluateOperandFloat(part.Trim(), out var v))
                        return false;

                    if (v < minValue)
                        minValue = v;
                }

                if (minValue == float.MaxValue)
                    minValue = 0f;

                // Example: "A && B" with A = 7 and B = 3 gives 3 whatever the target is. The
                // caller then clamps it to maxValue.
                progressValue = minValue;
                return true;
            }

            // ------------------------------------------------------------
            // || の場合は、最大値を進捗として採用
            // ------------------------------------------------------------
            if (ContainsLogicalOr(paramExp))
            {
                var parts = SplitByOperator(paramExp, "||");
                if (parts.Length == 0) return false;

                float maxVal = float.MinValue;
                bool anyEvaluated = false;

                foreach (var part in parts)
                {
                    if (!TryEvaluateOperandFloat(part.Trim(), out var v))
                        return false;

                    anyEvaluated = true;

                    if (v > maxVal)
                        maxVal = v;
                }

                if (!anyEvaluated)
                    return false;

                // Example: "A || B" with A = 2 and B = 9 gives 9, which the caller clamps to the
                // target.
                progressValue = maxVal;
                return true;
            }

            // ------------------------------------------------------------
            // 単純式
            // ------------------------------------------------------------
            if (!TryEvaluateOperandFloat(paramExp.Trim(), out var value))
                return false;

            progressValue = value;
            return true;
        }

        /// <summary>
        /// Passes one operand to the engine: CreateExpression parses the text, and CalcExpression
        /// evaluates it against the current parameters. Any exception, a missing engine, or a
        /// result that cannot be read as a bool returns false.
        /// </summary>
        private bool TryEvaluateOperandTruthy(string exp, out bool value)
        {
            value = false;

            if (string.IsNullOrWhiteSpace(exp))
                return false;

            if (Engine == null || Engine.Param == null)
                return false;

            try
            {
                var parser = Engine.Param.CreateExpression(exp.Trim());
                object obj = Engine.Param.CalcExpression(parser);

                return TryConvertToTruthy(obj, out value);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Uses the same two-step engine evaluation as TryEvaluateOperandTruthy, but converts the
        /// result to float. A failed parse, a thrown evaluation or an unconvertible result all
        /// return false with value 0.
        /// </summary>
        private bool TryEvaluateOperandFloat(string exp, out float value)
        {
            value = 0f;

            if (string.IsNullOrWhiteSpace(exp))
                return false;

            if (Engine == null || Engine.Param == null)
                return false;

            try
            {
                var parser = Engine.Param.CreateExpression(exp.Trim());
                object obj = Engine.Param.CalcExpression(parser);

                return TryConvertToFloat(obj, out value);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Maps an evaluated result to true or false. Numbers count as true when their magnitude
        /// exceeds 0.00001, so 0.000005 reads as false and -1 as true. Strings are tried as a bool,
        /// then as a number in the invariant culture, then in the device culture.
        /// </summary>
        private bool TryConvertToTruthy(object value, out bool result)
        {
            result = false;
            if (value == null) return false;

            switch (value)
            {
                case bool b:
                    result = b;
                    return true;

                case int i:
                    result = i != 0;
                    return true;

                case long l:
                    result = l != 0;
                    return true;

                case float f:
                    result = Mathf.Abs(f) > 0.00001f;
                    return true;

                case double d:
                    result = Math.Abs(d) > 0.00001d;
                    return true;

                case string s:
                    // bool.TryParse accepts true and false in any letter case, so "TRUE" and
                    // "False" both succeed. "1" falls through to the number tests.
                    if (bool.TryParse(s, out var parsedBool))
                    {
                        result = parsedBool;
                        return true;
                    }

                    if (float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsedFloat))
                    {
                        result = Mathf.Abs(parsedFloat) > 0.00001f;
                        return true;
                    }

                    if (float.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out parsedFloat))
                    {
                        result = Mathf.Abs(parsedFloat) > 0.00001f;
                        return true;
                    }

                    return false;
            }

            // Types outside the switch, such as decimal, are not converted and count as
            // unevaluable.
            return false;
        }

        /// <summary>
        /// Maps an evaluated result to float. A bool becomes 1 or 0, so a boolean operand compared
        /// with CompleteCond "1" completes when it is true. A double is narrowed to float, and any
        /// other type is tried through Convert.ToSingle before the method gives up.
        /// </summary>
        private bool TryConvertToFloat(object value, out float result)
        {
            result = 0f;
            if (value == null) return false;

            switch (value)
            {
                case int i:
                    result = i;
                    return true;

                case long l:
                    result = l;
                    return true;

                case float f:
                    result = f;
                    return true;

                case double d:
                    result = (float)d;
                    return true;

                case bool b:
                    result = b ? 1f : 0f;
                    return true;

                case string s:
                    // When both parses fail, TryParse leaves result at 0 and the method returns
                    // false.
                    return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out result)
                        || float.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out result);
            }

            try
            {
                result = Convert.ToSingle(value, CultureInfo.InvariantCulture);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// A plain substring test that ignores parentheses and quotes, so any &amp;&amp; in the
        /// text triggers splitting. Example: "(a &amp;&amp; b) || c" splits into "(a" and "b) ||
        /// c".
        /// </summary>
        private bool ContainsLogicalAnd(string exp)
        {
            return !string.IsNullOrWhiteSpace(exp) && exp.Contains("&&");
        }

        private bool ContainsLogicalOr(string exp)
        {
            return !string.IsNullOrWhiteSpace(exp) && exp.Contains("||");
        }

        /// <summary>
        /// Splits on the literal operator, trims each part and drops empty ones. Example: "a
        /// &amp;&amp; &amp;&amp; b" gives ["a", "b"], and "&amp;&amp;" gives an empty array, which
        /// callers treat as unevaluable.
        /// </summary>
        private string[] SplitByOperator(string exp, string op)
        {
            if (string.IsNullOrWhiteSpace(exp))
                return Array.Empty<string>();

            return exp
                .Split(new[] { op }, StringSplitOptions.None)
                .Select(x => x.Trim())
                .Where(x => !string.IsNullOrEmpty(x))
                .ToArray();
        }

        /// <summary>
        /// Resolves the engine through GetAdvEngineCacheFindIfMissing, passing the serialized field
        /// by ref so that a found engine can be kept there for later calls. All table access goes
        /// through this property, and most methods return false or an empty result when it yields
        /// null.
        /// </summary>
        public AdvEngine Engine
        {
            get { return this.GetAdvEngineCacheFindIfMissing(ref engine); }
        }

        /// <summary>
        /// Can be assigned in the Inspector. When left empty, the Engine property looks the engine
        /// up.
        /// </summary>
        [SerializeField]
        private AdvEngine engine;

        /// <summary>
        /// Copies each non-null ReadScenario row into ReadScenarioData. A missing column reads as
        /// "" or false, which looks the same as a cell that really is empty or false.
        /// </summary>
        public List<ReadScenarioData> GetReadScenarioData()
        {
            var result = new List<ReadScenarioData>();
            if (!TryGetTbl(Table.ReadScenario, out var tbl)) return result;
            foreach (var kv in tbl.Tbl)
            {
                var row = kv.Value; if (row == null) continue;
                result.Add(new ReadScenarioData {
                    Id        = GetStr (row, Cols.Id,       ""),
                    SystemReadFlg = GetBool(row, Cols.SystemReadFlg, false),
                    ReadFlg = GetBool(row, Cols.ReadFlg, false),
                });
            }
            return result;
        }
        /// <summary>
        /// Copies every non-null Heroine row, in table order, into HeroineData. Missing or
        /// unreadable cells take the fallback 0, false or "", so a missing column cannot be told
        /// apart from a real zero.
        /// </summary>
        public List<HeroineData> GetHeroineData()
        {
            var result = new List<HeroineData>();
            if (!TryGetTbl(Table.Heroine, out var tbl)) return result;
            foreach (var kv in tbl.Tbl)
            {
                var row = kv.Value; if (row == null) continue;
                result.Add(new HeroineData {
                    Id        = GetStr (row, Cols.Id,       ""),
                    Name      = GetStr (row, Cols.Name,     ""),
                    DisplayName      = GetStr (row, Cols.DisplayName,     ""),
                    DisplayFullName      = GetStr (row, Cols.DisplayFullName,     ""),
                    AfterCount      = GetInt (row, Cols.AfterCount,     0),
                    AfterInterval      = GetBool (row, Cols.AfterInterval,     false),
                    Love = GetInt (row, Cols.Love, 0),
                    LovePoint = GetInt (row, Cols.LovePoint, 0),
                    LoveMaxFlg      = GetBool (row, Cols.LoveMaxFlg, false),
                    YoiLine = GetInt (row, Cols.YoiLine, 0),
                    SelectCount = GetInt (row, Cols.SelectCount, 0),
                    MapCount = GetInt (row, Cols.MapCount, 0),
                    FoodSp      = GetBool (row, Cols.FoodSp, false),
                    Game1WinCount = GetInt (row, Cols.Game1WinCount, 0),
                    Game2WinCount = GetInt (row, Cols.Game2WinCount, 0),
                    BirthdayEvent      = GetBool (row, Cols.BirthdayEvent, false),
                    BirthdayPresent      = GetBool (row, Cols.BirthdayPresent, false),
                    BirthdayMonth      = GetBool (row, Cols.BirthdayMonth, false),
                    BirthdayWeek      = GetBool (row, Cols.BirthdayWeek, false),
                    PresentCount      = GetBool (row, Cols.PresentCount, false),
                    Vip      = GetBool (row, Cols.Vip, false),
                    VipCount = GetInt (row, Cols.VipCount, 0)
                    
                });
            }
            return result;
        }
        /// <summary>
        /// Returns a default HeroineData, with null strings and zero values, when no row matches.
        /// Use TryGetHeroineData to tell the two cases apart.
        /// </summary>
        public HeroineData GetHeroineData(string id)
        {
            return TryGetHeroineData(id, out var data) ? data : default;
        }

        /// <summary>
        /// Finds the first row whose Id cell equals id exactly, using an ordinal, case-sensitive
        /// comparison. Only the Id column is matched here, not the row key; the setters'
        /// TryResolveStructIndexKeyAndRow also accepts row keys.
        /// </summary>
        public bool TryGetHeroineData(string id, out HeroineData data)
        {
            data = default;
            if (string.IsNullOrEmpty(id)) return false;

            if (!TryGetTbl(Table.Heroine, out var tbl)) return false;

            foreach (var kv in tbl.Tbl)
            {
                var row = kv.Value;
                if (row == null) continue;

                string rid = GetStr(row, Cols.Id, "");
                if (rid != id) continue;

                data = new HeroineData
                {
                    Id = rid,
                    Name = GetStr(row, Cols.Name, ""),
                    DisplayName = GetStr(row, Cols.DisplayName, ""),
                    DisplayFullName = GetStr(row, Cols.DisplayFullName, ""),
                    AfterCount = GetInt(row, Cols.AfterCount, 0),
                    AfterInterval = GetBool(row, Cols.AfterInterval, false),
                    Love = GetInt(row, Cols.Love, 0),
                    LovePoint = GetInt(row, Cols.LovePoint, 0),
                    LoveMaxFlg = GetBool(row, Cols.LoveMaxFlg, false),
                    YoiLine = GetInt(row, Cols.YoiLine, 0),
                    SelectCount = GetInt(row, Cols.SelectCount, 0),
                    MapCount = GetInt(row, Cols.MapCount, 0),
                    Game1WinCount = GetInt(row, Cols.Game1WinCount, 0),
                    Game2WinCount = GetInt(row, Cols.Game2WinCount, 0),
                    FoodSp = GetBool(row, Cols.FoodSp, false),
                    BirthdayEvent = GetBool(row, Cols.BirthdayEvent, false),
                    BirthdayPresent = GetBool(row, Cols.BirthdayPresent, false),
                    BirthdayMonth = GetBool(row, Cols.BirthdayMonth, false),
                    BirthdayWeek = GetBool(row, Cols.BirthdayWeek, false),
                    PresentCount = GetBool(row, Cols.PresentCount, false),
    
                    Vip = GetBool(row, Cols.Vip, false),
                    VipCount = GetInt(row, Cols.VipCount, 0)
                };

                return true;
            }

            return false;
        }
        /// <summary>
        /// Copies each non-null Link row into LinkData. Date, Order and TrigWeek are the cells that
        /// SetLinkDateIfEmpty fills in.
        /// </summary>
        public List<LinkData> GetLinkData()
        {
            var result = new List<LinkData>();
            if (!TryGetTbl(Table.Link, out var tbl)) return result;
            foreach (var kv in tbl.Tbl)
            {
                var row = kv.Value; if (row == null) continue;
                result.Add(new LinkData {
                    Id = GetStr (row, Cols.Id, ""),
                    AlertFlg = GetBool (row, Cols.AlertFlg, false),
                    ReadFlg = GetBool (row, Cols.ReadFlg, false),
                    ResCompFlg      = GetBool (row, Cols.ResCompFlg, false),
                    ResSelect = GetStr (row, Cols.ResSelect, ""), 
                    WeekendReadFlg = GetBool (row, Cols.WeekendReadFlg, false),
                    Cond = GetStr (row, Cols.Cond, ""), 
                    CondTmp = GetStr (row, Cols.CondTmp, ""), 
                    CondDetail = GetStr (row, Cols.CondDetail, ""), 
                    Detail = GetStr (row, Cols.Detail, ""), 
                    Heroine = GetStr (row, Cols.Heroine, ""), 
                    ScreenName = GetStr (row, Cols.ScreenName, ""), 
                    Date = GetStr (row, Cols.Date, ""), 
                    Order = GetInt (row, Cols.Order, 0), 
                    WaitWeek = GetInt (row, Cols.WaitWeek, 0), 
                    TrigWeek = GetInt (row, Cols.TrigWeek, 0)
                    
                });
            }
            return result;
        }

        public LinkData FindLinkDataByIdAndHeroine(string id, string heroine)
        {
            return TryFindLinkDataByIdAndHeroine(id, heroine, out var data) ? data : default;
        }

        /// <summary>
        /// Both the Id and Heroine cells must match exactly, so rows sharing an Id are told apart
        /// by Heroine. An empty argument returns false without scanning.
        /// </summary>
        public bool TryFindLinkDataByIdAndHeroine(string id, string heroine, out LinkData data)
        {
            data = default;

            if (string.IsNullOrEmpty(id)) return false;
            if (string.IsNullOrEmpty(heroine)) return false;

            if (!TryGetTbl(Table.Link, out var tbl)) return false;

            foreach (var kv in tbl.Tbl)
            {
                var row = kv.Value;
                if (row == null) continue;

                string rid = GetStr(row, Cols.Id, "");
                if (rid != id) continue;

                string rHeroine = GetStr(row, Cols.Heroine, "");
                if (rHeroine != heroine) continue;

                data = new LinkData
                {
                    Id = rid,
                    AlertFlg = GetBool(row, Cols.AlertFlg, false),
                    ReadFlg = GetBool(row, Cols.ReadFlg, false),
                    ResCompFlg = GetBool(row, Cols.ResCompFlg, false),
                    ResSelect = GetStr(row, Cols.ResSelect, ""),
                    WeekendReadFlg = GetBool(row, Cols.WeekendReadFlg, false),
                    Cond = GetStr(row, Cols.Cond, ""),
                    CondTmp = GetStr(row, Cols.CondTmp, ""),
                    CondDetail = GetStr(row, Cols.CondDetail, ""),
                    Detail = GetStr(row, Cols.Detail, ""),
                    Heroine = rHeroine,
                    ScreenName = GetStr(row, Cols.ScreenName, ""),
                    Date = GetStr(row, Cols.Date, ""),
                    Order = GetInt(row, Cols.Order, 0),
                    WaitWeek = GetInt(row, Cols.WaitWeek, 0),
                    TrigWeek = GetInt(row, Cols.TrigWeek, 0)
                };

                return true;
            }

            return false;
        }
        /// <summary>
        /// The three lists share GetLinkCommandDataInternal&lt;T&gt;, which reads the same seven
        /// columns from whichever table is named.
        /// </summary>
        public List<LinkAData> GetLinkAData() =>
            GetLinkCommandDataInternal<LinkAData>(Table.LinkA);
        public List<LinkBData> GetLinkBData() =>
            GetLinkCommandDataInternal<LinkBData>(Table.LinkB);
        public List<LinkCData> GetLinkCData() =>
            GetLinkCommandDataInternal<LinkCData>(Table.LinkC);

        /// <summary>
        /// Lists open items whose SlgItem flag is true. GetFilteredItemData already drops rows
        /// whose ItemOpen is false.
        /// </summary>
        public List<ItemData> GetItemData()
        {
            return GetFilteredItemData(x => x.SlgItem);
        }

        public ItemData GetItemData(string id)
        {
            return TryGetItemData(id, out var data) ? data : default;
        }

        /// <summary>
        /// Looks the row up by its Id cell and returns it whether or not ItemOpen is set, unlike
        /// the list getters.
        /// </summary>
        public bool TryGetItemData(string id, out ItemData data)
        {
            data = default;

            if (string.IsNullOrEmpty(id)) return false;

            if (!TryGetTbl(Table.Item, out var tbl)) return false;

            foreach (var kv in tbl.Tbl)
            {
                var row = kv.Value;
                if (row == null) continue;

                string rid = GetStr(row, Cols.Id, "");
                if (rid != id) continue;

                data = CreateItemData(row);
                return true;
            }

            return false;
        }
        /// <summary>
        /// Keeps open items whose SlgShop cell evaluates true, either as a condition expression or
        /// as the literal TRUE or FALSE. A blank SlgShop hides the item.
        /// </summary>
        public List<ItemData> GetShopItemData()
        {
            return GetFilteredItemData(x => EvaluateSlgShopCondition(x.SlgShop));
        }
        /// <summary>
        /// An item is listed only when its ItemOpen is also true, since GetFilteredItemData checks
        /// that before the ClubPresent condition.
        /// </summary>
        public List<ItemData> GetClubPresentItemData()
        {
            // ここでは SlgShop には一切依存せず、
            // ClubPresent 条件だけで抽出する
            return GetFilteredItemData(x =>
                EvaluateClubPresentCondition(x)
            );
        }
        /// <summary>
        /// Evaluates the item's ClubPresent cell through EvaluateItemCondition. The Id and column
        /// name are passed only for the warning text.
        /// </summary>
        public bool EvaluateClubPresentCondition(ItemData data)
        {
            return EvaluateItemCondition(
                data.ClubPresent,
                data.Id,
                Cols.ClubPresent);
        }

        public bool EvaluateClubTalkCondition(ItemData data)
        {
            return EvaluateItemCondition(
                data.ClubTalk,
                data.Id,
                Cols.ClubTalk);
        }
        /// <summary>
        /// Shared test for item condition cells. Blank text is false. The literals TRUE and FALSE,
        /// in any case, are decided without the engine. Anything else goes to
        /// CalcExpressionBoolean. A missing engine or an exception yields false, and the exception
        /// is logged with the item Id and column.
        /// </summary>
        public bool EvaluateItemCondition(string condition, string id, string columnName)
        {
            if (string.IsNullOrWhiteSpace(condition))
                return false;

            condition = condition.Trim();

            if (string.Equals(condition, "TRUE", StringComparison.OrdinalIgnoreCase))
                return true;

            if (string.Equals(condition, "FALSE", StringComparison.OrdinalIgnoreCase))
                return false;

            if (Engine == null || Engine.Param == null)
                return false;

            try
            {
                return Engine.Param.CalcExpressionBoolean(condition);
            }
            catch (Exception e)
            {
                Debug.LogWarning(
                    $"[ParamTbl] Item条件式エラー: Id={id}, Column={columnName}, Cond={condition}\n{e}"
                );
                return false;
            }
        }
        public List<ItemData> GetClubTalkItemData()
        {
            // ここでは SlgShop には一切依存せず、
            // ClubTalk 条件だけで抽出する
            return GetFilteredItemData(x =>
                EvaluateClubTalkCondition(x)
            );
        }

        /// <summary>
        /// Passes an empty Id, so warnings for shop conditions show "Id=" with nothing after it.
        /// </summary>
        private bool EvaluateSlgShopCondition(string condition)
        {
            return EvaluateItemCondition(condition, "", Cols.SlgShop);
        }

        /// <summary>
        /// Accepts "true" in any case, or "1", after trimming. Everything else, including blank
        /// text, is false.
        /// </summary>
        private static bool IsTrueString(string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return false;
            value = value.Trim();
            return string.Equals(value, "true", StringComparison.OrdinalIgnoreCase)
                || string.Equals(value, "1", StringComparison.OrdinalIgnoreCase)
                || string.Equals(value, "TRUE", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Writes any column of an Item row. id may be a row key or an Id cell value, and
        /// columnName is matched loosely against the sheet header. Returns false when the row or
        /// column is missing or when the engine rejects the value.
        /// </summary>
        public bool SetItemData(string id, string columnName, object value)
        {
            if (string.IsNullOrEmpty(id)) return false;
            if (Engine == null || Engine.Param == null) return false;

            if (!TryResolveStructIndexKeyAndRow(Table.Item, id, out var indexKey, out var row))
                return false;

            if (!FindActualColumnKey(row, columnName, out var actualCol))
                return false;

            string tableKey = Table.Item.Replace("{}", "");
            string path = $"{tableKey}[{indexKey}].{actualCol}";
            return Engine.Param.TrySetParameter(path, value);
        }

        /// <summary>
        /// Public entry point for the mission list. It refreshes first, then returns every visible
        /// mission regardless of Status.
        /// </summary>
        public List<MissionData> GetMissionData()
        {
            // ★Mission一覧取得時にも、達成済み状態を反映
            RefreshMissionStatus();

            return GetMissionDataInternal();
        }

        /// <summary>
        /// Reads one Mission row. A missing Status cell reads as 0 and a missing ShowFlg as false,
        /// so such a row counts as unseen.
        /// </summary>
        private MissionData CreateMissionData(AdvParamStruct row)
        {
            return new MissionData
            {
                Id = GetStr (row, Cols.Id, ""),
                Trial = GetBool (row, Cols.Trial, false),
                Status = GetInt (row, Cols.Status, 0),
                ShowFlg = GetBool (row, Cols.ShowFlg, false),
                Cond = GetStr (row, Cols.Cond, ""),
                CondDetail = GetStr (row, Cols.CondDetail, ""),
                Title = GetStr (row, Cols.Title, ""),
                CompleteParam = GetStr (row, Cols.CompleteParam, ""),
                CompleteCond = GetStr (row, Cols.CompleteCond, ""),
                Detail = GetStr (row, Cols.Detail, ""),
                Result = GetStr (row, Cols.Result, ""),
                ResultDetail = GetStr (row, Cols.ResultDetail, ""),
                ResultExe = GetStr (row, Cols.ResultExe, ""),
                ResultDetailExe = GetStr (row, Cols.ResultDetailExe, ""),
                ResultDialogMessage = GetStr (row, Cols.ResultDialogMessage, "")
            };
        }

      
        /// <summary>
        /// Copies each non-null Job row into JobData in table order. Missing cells fall back to 0,
        /// false or "".
        /// </summary>
        public List<JobData> GetJobData()
        {
            var result = new List<JobData>();
            if (!TryGetTbl(Table.Job, out var tbl)) return result;
            foreach (var kv in tbl.Tbl)
            {
                var row = kv.Value; if (row == null) continue;
                result.Add(new JobData {
                    Id        = GetStr (row, Cols.Id,       ""),
                    Count = GetInt (row, Cols.Count, 0),
                    CountMax = GetInt (row, Cols.CountMax, 0),
                    CountMaxDetail = GetStr (row, Cols.CountMaxDetail, ""),
                    SameDayDone      = GetBool (row, Cols.SameDayDone, false),
                    Random      = GetBool (row, Cols.Random, false),
                    Cond = GetStr (row, Cols.Cond, ""), 
                    CondDetail = GetStr (row, Cols.CondDetail, ""), 
                    Title = GetStr (row, Cols.Title, ""), 
                    Detail = GetStr (row, Cols.Detail, ""), 
                    BasePrice = GetInt (row, Cols.BasePrice, 0),
                    Action = GetInt (row, Cols.Action, 0),
                    ApplyCond = GetStr (row, Cols.ApplyCond, ""), 
                    ApplyCondDetail = GetStr (row, Cols.ApplyCondDetail, ""), 
                    ResultStatusBounusParam = GetStr (row, Cols.ResultStatusBounusParam, ""), 
                    ResultStatusBounusParamDetail = GetStr (row, Cols.ResultStatusBounusParamDetail, ""), 
                    ResultScenario = GetStr (row, Cols.ResultScenario, ""), 
                    ResultScenarioCond = GetStr (row, Cols.ResultScenarioCond, ""), 
                    ResultStatus = GetStr (row, Cols.ResultStatus, ""), 
                    ResultItem = GetStr (row, Cols.ResultItem, ""), 
                    ResultItemNum = GetInt (row, Cols.ResultItemNum, 0),
                    ResultItemDetail = GetStr (row, Cols.ResultItemDetail, ""), 
                    ResultParam = GetStr (row, Cols.ResultParam, "")
                });
            }
            return result;
        }
        /// <summary>
        /// Clears SameDayDone on every job that has it set. Each job is written separately through
        /// SetJobData, which finds its row again by Id. A failure is logged, and the loop continues
        /// with the next job.
        /// </summary>
        public void ResetJobSameDayDone()
        {
            var list = GetJobData();
            if (list == null) return;

            foreach (var data in list)
            {
                if (string.IsNullOrEmpty(data.Id)) continue;
                if (!data.SameDayDone) continue; // trueのものだけ戻す

                bool ok = SetJobData(data.Id, Cols.SameDayDone, false);

                if (!ok)
                {
                    Debug.LogWarning($"[SlgJob] SameDayDone リセット失敗: JobId={data.Id}");
                }
            }
        }
        /// <summary>
        /// Returns a default JobData when no Id matches; TryGetJobData reports the miss.
        /// </summary>
        public JobData GetJobData(string id)
        {
            return TryGetJobData(id, out var data) ? data : default;
        }

        /// <summary>
        /// Exact, case-sensitive match on the Id cell. If two rows share an Id, the first one found
        /// wins.
        /// </summary>
        public bool TryGetJobData(string id, out JobData data)
        {
            data = default;

            if (string.IsNullOrEmpty(id)) return false;

            if (!TryGetTbl(Table.Job, out var tbl)) return false;

            foreach (var kv in tbl.Tbl)
            {
                var row = kv.Value;
                if (row == null) continue;

                string rid = GetStr(row, Cols.Id, "");
                if (rid != id) continue;

                data = new JobData
                {
                    Id = rid,
                    Count = GetInt (row, Cols.Count, 0),
                    CountMax = GetInt (row, Cols.CountMax, 0),
                    CountMaxDetail = GetStr (row, Cols.CountMaxDetail, ""),
                    SameDayDone = GetBool (row, Cols.SameDayDone, false),
                    Random = GetBool (row, Cols.Random, false),
                    Cond = GetStr (row, Cols.Cond, ""),
                    CondDetail = GetStr (row, Cols.CondDetail, ""),
                    Title = GetStr (row, Cols.Title, ""), 
                    Detail = GetStr (row, Cols.Detail, ""), 
                    BasePrice = GetInt (row, Cols.BasePrice, 0),
                    Action = GetInt (row, Cols.Action, 0),
                    ApplyCond = GetStr (row, Cols.ApplyCond, ""), 
                    ApplyCondDetail = GetStr (row, Cols.ApplyCondDetail, ""), 
                    ResultStatusBounusParam = GetStr (row, Cols.ResultStatusBounusParam, ""), 
                    ResultStatusBounusParamDetail = GetStr (row, Cols.ResultStatusBounusParamDetail, ""), 
                    ResultScenario = GetStr (row, Cols.ResultScenario, ""), 
                    ResultScenarioCond = GetStr (row, Cols.ResultScenarioCond, ""), 
                    ResultStatus = GetStr (row, Cols.ResultStatus, ""), 
                    ResultItem = GetStr (row, Cols.ResultItem, ""), 
                    ResultItemNum = GetInt (row, Cols.ResultItemNum, 0),
                    ResultItemDetail = GetStr (row, Cols.ResultItemDetail, ""),
                    ResultParam = GetStr (row, Cols.ResultParam, "")
                };

                return true;
            }

            return false;
        }

        /// <summary>
        /// Writes one cell of a Job row located by row key or Id cell, with the header resolved
        /// loosely. Returns false for an empty id, a missing engine, row or column, or a rejected
        /// write.
        /// </summary>
        public bool SetJobData(string id, string columnName, object value)
        {
            if (string.IsNullOrEmpty(id)) return false;
            if (Engine == null || Engine.Param == null) return false;

            if (!TryResolveStructIndexKeyAndRow(Table.Job, id, out var indexKey, out var row))
                return false;

            if (!FindActualColumnKey(row, columnName, out var actualCol))
                return false;

            string tableKey = Table.Job.Replace("{}", "");
            string path = $"{tableKey}[{indexKey}].{actualCol}";

            return Engine.Param.TrySetParameter(path, value);
        }

        /// <summary>
        /// Copies each non-null Drink row. The A, B and C fields are read from the columns named by
        /// Cols.DrinkA, Cols.DrinkB and Cols.DrinkC.
        /// </summary>
        public List<DrinkData> GetDrinkData()
        {
            var result = new List<DrinkData>();
            if (!TryGetTbl(Table.Drink, out var tbl)) return result;
            foreach (var kv in tbl.Tbl)
            {
                var row = kv.Value; if (row == null) continue;
                result.Add(new DrinkData {
                    Id= GetStr (row, Cols.Id, ""), 
                    Bottle      = GetBool (row, Cols.Bottle, false), 
                    Cond = GetStr (row, Cols.Cond, ""),
                    DrinkName = GetStr (row, Cols.DrinkName, ""),
                    Price = GetInt (row, Cols.Price, 0),
                    Alcohol = GetInt (row, Cols.Alcohol, 0),
                    Amount = GetInt (row, Cols.Amount, 0),
                    Result = GetStr (row, Cols.Result, ""),
                    A      = GetBool (row, Cols.DrinkA, false),
                    B      = GetBool (row, Cols.DrinkB, false),
                    C      = GetBool (row, Cols.DrinkC, false)
                });
            }
            return result;
        }
        public DrinkData GetDrinkItemData(string id)
        {
            return TryGetDrinkItemData(id, out var data) ? data : default;
        }

        /// <summary>
        /// Exact match on the Id cell. Returns false and leaves data at its default when id is
        /// empty or not found.
        /// </summary>
        public bool TryGetDrinkItemData(string id, out DrinkData data)
        {
            data = default;

            if (string.IsNullOrEmpty(id)) return false;
            if (!TryGetTbl(Table.Drink, out var tbl)) return false;

            foreach (var kv in tbl.Tbl)
            {
                var row = kv.Value; if (row == null) continue;
                string rid = GetStr(row, Cols.Id, "");
                if (rid != id) continue;

                data = new DrinkData
                {
                    Id= GetStr (row, Cols.Id, ""), 
                    Bottle      = GetBool (row, Cols.Bottle, false), 
                    Cond = GetStr (row, Cols.Cond, ""),
                    DrinkName = GetStr (row, Cols.DrinkName, ""),
                    Price = GetInt (row, Cols.Price, 0),
                    Alcohol = GetInt (row, Cols.Alcohol, 0),
                    Amount = GetInt (row, Cols.Amount, 0),
                    Result = GetStr (row, Cols.Result, ""),
                    A      = GetBool (row, Cols.DrinkA, false),
                    B      = GetBool (row, Cols.DrinkB, false),
                    C      = GetBool (row, Cols.DrinkC, false)
                };
                return true;
            }
            return false;
        }
        /// <summary>
        /// Copies each non-null Food row into FoodData. GetFoodMinPrice reads its Price values.
        /// </summary>
        public List<FoodData> GetFoodData()
        {
            var result = new List<FoodData>();
            if (!TryGetTbl(Table.Food, out var tbl)) return result;
            foreach (var kv in tbl.Tbl)
            {
                var row = kv.Value; if (row == null) continue;
                result.Add(new FoodData {
                    Id= GetStr (row, Cols.Id, ""), 
                    Cond = GetStr (row, Cols.Cond, ""),
                    FoodName = GetStr (row, Cols.FoodName, ""),
                    Price = GetInt (row, Cols.Price, 0),
                    Detail = GetStr (row, Cols.Detail, ""),
                    Result = GetStr (row, Cols.Result, ""),
                    ResultA= GetInt (row, Cols.ResultA, 0),
                    ResultB = GetInt (row, Cols.ResultB, 0),
                    ResultC = GetInt (row, Cols.ResultC, 0),
                    ResultScenarioA      = GetBool (row, Cols.ResultScenarioA, false),
                    ResultScenarioB      = GetBool (row, Cols.ResultScenarioB, false),
                    ResultScenarioC      = GetBool (row, Cols.ResultScenarioC, false)
                });
            }
            return result;
        }

        /// <summary>
        /// Copies each non-null row of the Z{} table. SetZShowFlg and SetZShowOrder write back the
        /// ShowFlg and ShowOrder cells read here.
        /// </summary>
        public List<ZData> GetZData()
        {
            var result = new List<ZData>();
            if (!TryGetTbl(Table.Z, out var tbl)) return result;
            foreach (var kv in tbl.Tbl)
            {
                var row = kv.Value; if (row == null) continue;
                result.Add(new ZData {
                    Id= GetStr (row, Cols.Id, ""), 
                    ShowFlg      = GetBool (row, Cols.ShowFlg, false),
                    ShowOrder = GetInt (row, Cols.ShowOrder, 0),
                    Cond = GetStr (row, Cols.Cond, ""),
                    CondDetail = GetStr (row, Cols.CondDetail, ""),
                    Heroine = GetStr (row, Cols.Heroine, ""),
                    ScreenName = GetStr (row, Cols.ScreenName, ""),
                    Account = GetStr (row, Cols.Account, ""),
                    Post = GetStr (row, Cols.Post, ""),
                    PostImage = GetStr (row, Cols.PostImage, ""),
                });
            }
            return result;
        }

        /// <summary>
        /// Copies each non-null Profile row. The Profile field comes from the column "Profile"
        /// through Cols.ProfileText, and every cell is read as text.
        /// </summary>
        public List<ProfileData> GetProfileData()
        {
            var result = new List<ProfileData>();
            if (!TryGetTbl(Table.Profile, out var tbl)) return result;
            foreach (var kv in tbl.Tbl)
            {
                var row = kv.Value;
                if (row == null) continue;
                result.Add(new ProfileData {
                    Heroine    = GetStr(row, Cols.Heroine,   ""),
                    NameText   = GetStr(row, Cols.NameText,  ""),
                    Image      = GetStr(row, Cols.Image,     ""), 
                    Profile    = GetStr(row, Cols.ProfileText,    ""),
                    Barthday      = GetStr(row, Cols.Barthday,     ""),
                    Seiza = GetStr(row, Cols.Seiza,  ""),
                    Blood    = GetStr(row, Cols.Blood,   ""),
                    Height   = GetStr(row, Cols.Height,  ""), 
                    Weight    = GetStr(row, Cols.Weight,    ""),
                    Secret1      = GetStr(row, Cols.Secret1,     ""),
                    Secret2 = GetStr(row, Cols.Secret2,  ""),
                    Secret3    = GetStr(row, Cols.Secret3,   "")
                });
            }
            return result;
        }
        /// <summary>
        /// Returns the manual pages for one View, or for every View when viewFilter is empty.
        /// isPrologue chooses which page-visibility column must be true, and rows whose Cond is
        /// false or throws are dropped. The list is sorted by Page; OrderBy is stable, so rows on
        /// the same Page keep table order.
        /// </summary>
        public List<ManualData> GetManualData(string viewFilter, bool isPrologue = false)
        {
            var list = new List<ManualData>();
            if (!TryGetTbl(Table.Manual, out var tbl)) return list;

            foreach (var kv in tbl.Tbl)
            {
                var row = kv.Value;
                if (row == null) continue;

                string view = GetStr(row, Cols.View, "");
                // An empty viewFilter keeps every View. Otherwise the match is exact and
                // case-sensitive.
                if (!string.IsNullOrEmpty(viewFilter) && view != viewFilter) continue;

                bool tut            = GetBool(row, Cols.Tutorial, false);
                bool notTut         = GetBool(row, Cols.NotTutorial, false);
                bool tutPage        = GetManualPageVisible(row, true);
                bool notTutPage     = GetManualPageVisible(row, false);

                // Prologue mode shows only tutorial pages and normal mode only non-tutorial pages.
                // A row flagged for both appears in both modes.
                if (isPrologue)
                {
                    if (!tutPage) continue;
                }
                else
                {
                    if (!notTutPage) continue;
                }

                // Cond の式が false の行は表示しない（エラー時は表示しない）
                string cond = GetStr(row, Cols.Cond, "");
                if (!string.IsNullOrWhiteSpace(cond))
                {
                    bool ok;
                    try { ok = Engine.Param.CalcExpressionBoolean(cond); }
                    catch (System.Exception e)
                    {
                        Debug.LogWarning($"[ParamTbl] Manual条件式エラー: Id={GetStr(row, Cols.Id, "")}, View={view}, Cond={cond}\n{e}");
                        ok = false;
                    }
                    if (!ok) continue;
                }

                list.Add(new ManualData
                {
                    Id             = GetStr(row, Cols.Id,      ""),
                    View           = view,
                    Cond           = cond,
                    Page           = GetInt(row, Cols.Page,     0),
                    ReadFlg        = GetBool(row, Cols.ReadFlg,   false),
                    Image          = GetStr(row, Cols.Image,   ""),
                    Tutorial       = tut,
                    NotTutorial    = notTut,
                    TutorialPage   = tutPage,
                    NotTutorialPage = notTutPage,
                });
            }

            return list.OrderBy(x => x.Page).ToList();
        }
        /// <summary>
        /// Condを通過する表示対象が1件でもあれば true。
        /// </summary>
        public bool HasManualTrigger(string viewFilter, bool isPrologue = false)
        {
            // Unlike GetManualData, this tests the raw Tutorial or NotTutorial flag rather than
            // the page-visibility columns. A row can therefore trigger while none of its pages is
            // listed, or the reverse. A Cond that throws is logged and treated as false.
            if (!TryGetTbl(Table.Manual, out var tbl)) return false;
            foreach (var kv in tbl.Tbl)
            {
                var row = kv.Value;
                if (row == null) continue;
                string view = GetStr(row, Cols.View, "");
                if (!string.IsNullOrEmpty(viewFilter) && view != viewFilter) continue;
                bool triggered = isPrologue
                    ? GetBool(row, Cols.Tutorial, false)
                    : GetBool(row, Cols.NotTutorial, false);
                if (!triggered) continue;
                string cond = GetStr(row, Cols.Cond, "");
                if (!string.IsNullOrWhiteSpace(cond))
                {
                    bool ok;
                    try  { ok = Engine.Param.CalcExpressionBoolean(cond); }
                    catch (System.Exception e)
                    {
                        Debug.LogWarning($"[ParamTbl] Manualトリガ条件式エラー: Id={GetStr(row, Cols.Id, "")}, View={view}, Cond={cond}\n{e}");
                        ok = false;
                    }
                    if (!ok) continue;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Prefers the TutorialPage or NotTutorialPage column. Only when the row has no such column
        /// does it read the Tutorial or NotTutorial flag instead. Example: a row with TutorialPage
        /// false and Tutorial true is hidden in prologue mode.
        /// </summary>
        private static bool GetManualPageVisible(AdvParamStruct row, bool isPrologue)
        {
            string wantPage = isPrologue ? Cols.TutorialPage : Cols.NotTutorialPage;

            if (FindActualColumnKey(row, wantPage, out var pageKey))
                return GetBool(row, pageKey, false);

            // 旧シートのための読み取り専用フォールバック
            string wantLegacy = isPrologue ? Cols.Tutorial : Cols.NotTutorial;
            return GetBool(row, wantLegacy, false);
        }

        /// <summary>
        /// Reads rows of the Map{} table as SubEventData, optionally only those whose View equals
        /// viewFilter. Conditions are not checked here.
        /// </summary>
        public List<SubEventData> GetSubEventData(string viewFilter)
        {
            var result = new List<SubEventData>();
            if (!TryGetTbl(Table.Map, out var tbl)) return result;
            foreach (var kv in tbl.Tbl)
            {
                var row = kv.Value; if (row == null) continue;
                string view = GetStr(row, Cols.View, "");
                if (!string.IsNullOrEmpty(viewFilter) && view != viewFilter) continue;
                result.Add(new SubEventData {
                    Id        = GetStr (row, Cols.Id,      ""),
                    View      = view,
                    Map        = GetStr (row, Cols.Map,      ""),
                    Spot1      = GetStr (row, Cols.Spot1,      ""),
                    Spot2      = GetStr (row, Cols.Spot2,      ""),
                    SpotShop      = GetStr (row, Cols.SpotShop,      ""),
                    Cond      = GetStr (row, Cols.Cond,      ""),
                    CondDetail      = GetStr (row, Cols.CondDetail,      ""),
                    Count     = GetInt (row, Cols.Count,     0),
                    CountCond = GetStr (row, Cols.CountCond, ""),
                    CountCondDetail = GetStr (row, Cols.CountCondDetail, ""),
                    Random = GetBool (row, Cols.Random, false),
                    Title     = GetStr (row, Cols.Title,     ""),
                    Detail    = GetStr (row, Cols.Detail,    ""),
                    ResultDialog = GetStr (row, Cols.ResultDialog, ""),
                    ResultDetail = GetStr (row, Cols.ResultDetail, ""),
                    ResultParam = GetStr (row, Cols.ResultParam, ""),
                    ResultParamA      = GetStr (row, Cols.ResultParamA, ""),
                    ResultParamB      = GetStr (row, Cols.ResultParamB, ""),
                    ResultParamC      = GetStr (row, Cols.ResultParamC, ""),
                    ResultItemDetail      = GetStr (row, Cols.ResultItemDetail, ""),
                    ResultItem      = GetStr (row, Cols.ResultItem, "")
                });
            }
            return result;
        }

        /// <summary>
        /// Filters GetSubEventData through CheckSubEvent, so only rows whose Cond holds and whose
        /// count limit is not yet reached remain.
        /// </summary>
        public List<SubEventData> GetSubEventList(string view)
        {
            var all  = GetSubEventData(view);
            var list = new List<SubEventData>();

            foreach (var d in all)
                if (CheckSubEvent(d)) list.Add(d);

            return list;
        }

        /// <summary>
        /// Writes the Count cell of a Map row, and marks the same Id as read in the ReadScenario
        /// table through both ReadFlg and SystemReadFlg. The non-short-circuit &amp; runs all three
        /// writes even if one fails. The result is true only if all three succeed, so id must
        /// resolve in both tables.
        /// </summary>
        public bool SetSubEventCount(string id, int value)
        {
            if (string.IsNullOrEmpty(id)) return false;
            if (Engine == null || Engine.Param == null) return false;

            if (!TryResolveStructIndexKeyAndRow(Table.Map, id, out var indexKey, out var row))
                return false;

            if (!FindActualColumnKey(row, Cols.Count, out var actualCol))
                return false;

            string tableKey = Table.Map.Replace("{}", "");
            string path = $"{tableKey}[{indexKey}].{actualCol}";
            return Engine.Param.TrySetParameter(path, value)
                & SetReadScenarioFlg(id, Cols.ReadFlg, true)
                & SetReadScenarioFlg(id, Cols.SystemReadFlg, true);
        }
        /// <summary>
        /// Writes one flag cell of the ReadScenario row found by row key or Id cell. Returns false
        /// when the row or column is missing.
        /// </summary>
        private bool SetReadScenarioFlg(string id, string columnName, bool value)
        {
            if (string.IsNullOrEmpty(id)) return false;
            if (Engine == null || Engine.Param == null) return false;

            if (!TryResolveStructIndexKeyAndRow(Table.ReadScenario, id, out var indexKey, out var row))
                return false;

            if (!FindActualColumnKey(row, columnName, out var actualCol))
                return false;

            string tableKey = Table.ReadScenario.Replace("{}", "");
            string path = $"{tableKey}[{indexKey}].{actualCol}";
            return Engine.Param.TrySetParameter(path, value);
        }

        /// <summary>
        /// Decides whether a sub-event is available. A non-empty Cond must evaluate true, and
        /// CountCond must not be empty. A CountCond of "0" means no limit; any other integer is a
        /// limit that Count must stay below. Example: CountCond "3" with Count 2 is available,
        /// while Count 3 is not. CountCond is read with int.Parse, so it must hold integer text.
        /// </summary>
        public bool CheckSubEvent(SubEventData data)
        {
            bool ok = true;
            if (!string.IsNullOrEmpty(data.Cond))
            {
                ok = Engine.Param.CalcExpressionBoolean(data.Cond);
            }

            if (!ok) return false;

            if (string.IsNullOrEmpty(data.CountCond))
            {
                return false;
            }
            // A CountCond of 0 lets the event repeat without limit.
            if (int.Parse(data.CountCond) == 0) return true;

            int countCond = int.Parse(data.CountCond);
            return data.Count < countCond;
        }
        /// <summary>
        /// Copies each non-null Skinship row into SkinshipData in table order.
        /// </summary>
        public List<SkinshipData> GetSkinshipData()
        {
            var result = new List<SkinshipData>();
            if (!TryGetTbl(Table.Skinship, out var tbl)) return result;
            foreach (var kv in tbl.Tbl)
            {
                var row = kv.Value; if (row == null) continue;
                result.Add(new SkinshipData {
                    Id = GetStr (row, Cols.Id, ""), 
                    Type = GetStr (row, Cols.Type, ""), 
                    R18 = GetBool (row, Cols.R18, false), 
                    Border = GetInt (row, Cols.Border, 0), 
                    NextBorder = GetInt (row, Cols.NextBorder, 0), 
                    Tokimeki = GetInt (row, Cols.Tokimeki, 0), 
                    NgLove = GetInt (row, Cols.NgLove, 0), 
                    NgTokimeki = GetInt (row, Cols.NgTokimeki, 0), 
                    Detail = GetStr (row, Cols.Detail, ""), 
                    Vip = GetBool (row, Cols.Vip, false), 
                    Trial = GetBool (row, Cols.Trial, false), 
                    Scenario = GetStr (row, Cols.Scenario, ""), 
                    AfterReq = GetInt (row, Cols.AfterReq, 0) 
                });
            }
            return result;
        }

        public SkinshipData GetSkinshipData(string id)
               {
                   return TryGetSkinshipData(id, out var data) ? data : default;
               }

               /// <summary>
               /// Exact match on the Id cell; if several rows match, the first one wins.
               /// </summary>
               public bool TryGetSkinshipData(string id, out SkinshipData data)
               {
                   data = default;

                   if (string.IsNullOrEmpty(id)) return false;

                   if (!TryGetTbl(Table.Skinship, out var tbl)) return false;

                   foreach (var kv in tbl.Tbl)
                   {
                       var row = kv.Value;
                       if (row == null) continue;

                       string rid = GetStr(row, Cols.Id, "");
                       if (rid != id) continue;

                       data = new SkinshipData
                       {
                           Id = rid,
                           Type = GetStr (row, Cols.Type, ""), 
                           R18 = GetBool (row, Cols.R18, false), 
                           Border = GetInt (row, Cols.Border, 0), 
                           NextBorder = GetInt (row, Cols.NextBorder, 0), 
                           Tokimeki = GetInt (row, Cols.Tokimeki, 0), 
                           NgLove = GetInt (row, Cols.NgLove, 0), 
                           NgTokimeki = GetInt (row, Cols.NgTokimeki, 0), 
                           Detail = GetStr (row, Cols.Detail, ""), 
                           Vip = GetBool (row, Cols.Vip, false), 
                           Trial = GetBool (row, Cols.Trial, false), 
                           Scenario = GetStr (row, Cols.Scenario, ""), 
                           AfterReq = GetInt (row, Cols.AfterReq, 0) 
                       };

                       return true;
                   }

                   return false;
               }

        /// <summary>
        /// Copies each non-null Schedule row. ShowFlg and ReadFlg feed CheckSchedule.
        /// </summary>
        public List<ScheduleData> GetScheduleData()
        {
            var result = new List<ScheduleData>();
            if (!TryGetTbl(Table.Schedule, out var tbl)) return result;
            foreach (var kv in tbl.Tbl)
            {
                var row = kv.Value; if (row == null) continue;
                result.Add(new ScheduleData {
                    Name = GetStr (row, Cols.Name, ""), 
                    Id = GetStr (row, Cols.Id, ""), 
                    ReadFlg = GetBool (row, Cols.ReadFlg, false), 
                    ShowFlg= GetBool (row, Cols.ShowFlg, false),
                    Cond = GetStr (row, Cols.Cond, ""),
                    Month = GetInt (row, Cols.Month, 0),
                    Week = GetInt (row, Cols.Week, 0),
                    Detail = GetStr (row, Cols.Detail, "")
                });
            }
            return result;
        }

        /// <summary>
        /// True when any schedule entry has been shown but not yet read. Cond is not evaluated
        /// here; only the two flags are checked.
        /// </summary>
        public bool CheckSchedule()
        {
            var all = GetScheduleData();

            foreach (var d in all)
            {
                if (d.ShowFlg && !d.ReadFlg) return true;
            }

            return false;
        }
        /// <summary>
        /// Sets ShowFlg to true for every entry whose Cond is empty or true. It never writes false,
        /// so an entry whose Cond later becomes false stays shown.
        /// </summary>
        public void CheckScheduleShowFlg()
        {
            var all = GetScheduleData();

            foreach (var d in all)
            {
                bool ok = true;
                if (!string.IsNullOrEmpty(d.Cond))
                {
                    ok = Engine.Param.CalcExpressionBoolean(d.Cond);
                }
                if(ok) SetScheduleShowFlg(d.Id, true);
            }
        }
        
        /// <summary>
        /// Writes ShowFlg of the Schedule row found by row key or Id cell.
        /// </summary>
        public bool SetScheduleShowFlg(string id, bool value)
        {
            if (string.IsNullOrEmpty(id)) return false;
            if (Engine == null || Engine.Param == null) return false;

            if (!TryResolveStructIndexKeyAndRow(Table.Schedule, id, out var indexKey, out var row))
                return false;

            if (!FindActualColumnKey(row, Cols.ShowFlg, out var actualCol))
                return false;

            string tableKey = Table.Schedule.Replace("{}", "");
            string path = $"{tableKey}[{indexKey}].{actualCol}";
            return Engine.Param.TrySetParameter(path, value);
        }
        /// <summary>
        /// Checks the row whose Id cell is "Item1" and returns true when its Num is above 0. A
        /// missing row reads as default data with Num 0, so the method returns false.
        /// </summary>
        public bool CheckItem()
        {

            var data = GetItemData("Item1");
            if (data.Num > 0)
            {
                return true;
            }

            return false;
        }

        public ScheduleData GetScheduleData(string id)
        {
            return TryGetScheduleData(id, out var data) ? data : default;
        }

        /// <summary>
        /// Exact match on the Id cell. Returns false with default data when no row matches.
        /// </summary>
        public bool TryGetScheduleData(string id, out ScheduleData data)
        {
            data = default;

            if (string.IsNullOrEmpty(id)) return false;

            if (!TryGetTbl(Table.Schedule, out var tbl)) return false;

            foreach (var kv in tbl.Tbl)
            {
                var row = kv.Value;
                if (row == null) continue;

                string rid = GetStr(row, Cols.Id, "");
                if (rid != id) continue;

                data = new ScheduleData
                {
                    Name = GetStr(row, Cols.Name, ""),
                    Id = rid,
                    ReadFlg = GetBool (row, Cols.ReadFlg, false),
                    ShowFlg = GetBool (row, Cols.ShowFlg, false),
                    Cond = GetStr (row, Cols.Cond, ""),
                    Month     = GetInt(row, Cols.Month, 0),
                    Week      = GetInt(row, Cols.Week, 0),
                    Detail    = GetStr(row, Cols.Detail, "")
                };

                return true;
            }

            return false;
        }

        /// <summary>
        /// The TalkA, TalkB and TalkC lists come from GetTalkInternal&lt;T&gt;, which reads only
        /// the five basic columns and not the selection columns.
        /// </summary>
        public List<TalkAData> GetTalkAData()
        {
            return GetTalkInternal<TalkAData>(Table.TalkA);
        }

        public List<TalkBData> GetTalkBData()
        {
            return GetTalkInternal<TalkBData>(Table.TalkB);
        }

        public List<TalkCData> GetTalkCData()
        {
            return GetTalkInternal<TalkCData>(Table.TalkC);
        }

        /// <summary>
        /// Reads the talk table chosen by heroineCode. The five basic columns are read by exact
        /// header. The selection columns go through GetStrLoose, which also accepts headers that
        /// differ in spaces or letter case.
        /// </summary>
        public List<TalkData> GetTalkData(string heroineCode)
        {
            string tableName = ToTalkTableName(heroineCode);
            var result = new List<TalkData>();
            if (!TryGetTbl(tableName, out var tbl)) return result;

            foreach (var kv in tbl.Tbl)
            {
                var row = kv.Value;
                if (row == null) continue;

                var data = new TalkData
                {
                    Name           = GetStr (row, Cols.Name,           ""),
                    Id             = GetStr (row, Cols.Id,             ""),
                    Cond           = GetStr (row, Cols.Cond,           ""),
                    ReadFlg        = GetBool(row, Cols.ReadFlg,        false),
                    Scenario       = GetStr (row, Cols.Scenario,       ""),

                    SelectA1Text   = GetStrLoose(row, Cols.SelectA1Text,   ""),
                    SelectA1Label  = GetStrLoose(row, Cols.SelectA1Label,  ""),
                    SelectA1Result = GetStrLoose(row, Cols.SelectA1Result, ""),
                    SelectA2Text   = GetStrLoose(row, Cols.SelectA2Text,   ""),
                    SelectA2Label  = GetStrLoose(row, Cols.SelectA2Label,  ""),
                    SelectA2Result = GetStrLoose(row, Cols.SelectA2Result, ""),
                    SelectA3Text   = GetStrLoose(row, Cols.SelectA3Text,   ""),
                    SelectA3Label  = GetStrLoose(row, Cols.SelectA3Label,  ""),
                    SelectA3Result = GetStrLoose(row, Cols.SelectA3Result, ""),

                    SelectB1Text   = GetStrLoose(row, Cols.SelectB1Text,   ""),
                    SelectB1Label  = GetStrLoose(row, Cols.SelectB1Label,  ""),
                    SelectB1Result = GetStrLoose(row, Cols.SelectB1Result, ""),
                    SelectB2Text   = GetStrLoose(row, Cols.SelectB2Text,   ""),
                    SelectB2Label  = GetStrLoose(row, Cols.SelectB2Label,  ""),
                    SelectB2Result = GetStrLoose(row, Cols.SelectB2Result, ""),
                    SelectB3Text   = GetStrLoose(row, Cols.SelectB3Text,   ""),
                    SelectB3Label  = GetStrLoose(row, Cols.SelectB3Label,  ""),
                    SelectB3Result = GetStrLoose(row, Cols.SelectB3Result, ""),

                    SelectC1Text   = GetStrLoose(row, Cols.SelectC1Text,   ""),
                    SelectC1Label  = GetStrLoose(row, Cols.SelectC1Label,  ""),
                    SelectC1Result = GetStrLoose(row, Cols.SelectC1Result, ""),
                    SelectC2Text   = GetStrLoose(row, Cols.SelectC2Text,   ""),
                    SelectC2Label  = GetStrLoose(row, Cols.SelectC2Label,  ""),
                    SelectC2Result = GetStrLoose(row, Cols.SelectC2Result, ""),
                    SelectC3Text   = GetStrLoose(row, Cols.SelectC3Text,   ""),
                    SelectC3Label  = GetStrLoose(row, Cols.SelectC3Label,  ""),
                    SelectC3Result = GetStrLoose(row, Cols.SelectC3Result, "")
                };

                result.Add(data);
            }

            return result;
        }

        /// <summary>
        /// Linear search over a freshly read list. An unmatched talkId returns a default TalkData
        /// with null strings.
        /// </summary>
        public TalkData GetTalkData(string heroineCode, string talkId)
        {
            var list = GetTalkData(heroineCode);
            foreach (var d in list)
            {
                if (d.Id == talkId) return d;
            }
            return default;
        }

        /// <summary>
        /// Resolves the header with FindActualColumnKey before reading the cell, so "SelectA1Text "
        /// or "selecta1text" also match.
        /// </summary>
        private string GetStrLoose(AdvParamStruct row, string wantKey, string fallback = "")
        {
            if (row == null || row.Tbl == null) return fallback;

            // 完全一致 + 空白差をここで吸収（最終防波堤）
            if (!FindActualColumnKey(row, wantKey, out var actual))
                return fallback;

            return GetStr(row, actual, fallback);
        }

        /// <summary>
        /// Maps a heroine code to its talk table after trimming and upper-casing. " b" gives TalkB,
        /// "C" gives TalkC, and anything else, including null, gives TalkA.
        /// </summary>
        private static string ToTalkTableName(string heroineCode)
        {
            string code = (heroineCode ?? "").Trim().ToUpperInvariant();
            if (code == "B") return Table.TalkB;
            if (code == "C") return Table.TalkC;
            return Table.TalkA;
        }


        /// <summary>
        /// Non-generic counterpart of GetLinkAData/B/C, returning LinkCommandData for the chosen
        /// table.
        /// </summary>
        public List<LinkCommandData> GetLinkTalkData(LinkTalkTable table)
            => GetLinkCommandDataInternal(ToLinkTableName(table));
        /// <summary>
        /// LinkTalkTable.B and LinkTalkTable.C select their own tables. Every other value falls
        /// back to LinkA.
        /// </summary>
        private static string ToLinkTableName(LinkTalkTable t)
        {
            switch (t)
            {
                case LinkTalkTable.B:
                    return Table.LinkB;
                case LinkTalkTable.C:
                    return Table.LinkC;
                default:
                    return Table.LinkA;
            }
        }
        /// <summary>
        /// Reads the seven command columns into LinkCommandData rows in table order, with WaitTime
        /// read as a float.
        /// </summary>
        private List<LinkCommandData> GetLinkCommandDataInternal(string tableName)
        {
            var result = new List<LinkCommandData>();
            if (!TryGetTbl(tableName, out var tbl)) return result;

            foreach (var kv in tbl.Tbl)
            {
                var row = kv.Value; if (row == null) continue;
                result.Add(new LinkCommandData {
                    Id      = GetStr (row, Cols.Id, ""), 
                    SortOrder      = GetInt (row, Cols.SortOrder, 0), 
                    Command      = GetStr (row, Cols.Command, ""), 
                    Message      = GetStr (row, Cols.Message, ""), 
                    Time      = GetStr (row, Cols.Time, ""), 
                    WaitTime      = GetFloat (row, Cols.WaitTime, 0f), 
                    Point      = GetInt (row, Cols.Point, 0) 
                });
            }
            return result;
        }

        /// <summary>
        /// Stamps a Link row with the current month and week text, but only while its Date cell is
        /// blank; a filled Date returns true unchanged. When the date is written, Order and
        /// TrigWeek both receive manage_week_count. Their write results are ignored, so the return
        /// value reflects only the Date write.
        /// </summary>
        public bool SetLinkDateIfEmpty(string id)
        {
            if (string.IsNullOrEmpty(id)) return false;
            if (Engine == null || Engine.Param == null) return false;

            if (!TryResolveStructIndexKeyAndRow(Table.Link, id, out var indexKey, out var row))
                return false;

            if (!FindActualColumnKey(row, Cols.Date, out var dateKey))
                return false;

            // いま入っている値を見て、空でなければ何もしない
            string dateValue = string.Format("{0}月",Engine.Param.GetParameterInt("manage_month"))
                + string.Format("{0}週目",Engine.Param.GetParameterInt("manage_week"));
            // The date text is built before this check from manage_month and manage_week. A
            // non-blank Date keeps its first stamp.
            if (!string.IsNullOrWhiteSpace(GetStr(row, dateKey, ""))) return true;

            string tableKey = Table.Link.Replace("{}", "");
            string path = $"{tableKey}[{indexKey}].{dateKey}";
            bool setDate = Engine.Param.TrySetParameter(path, dateValue);

            // OrderとTrigWeekも同時に現在値を書き込む
            if (setDate && FindActualColumnKey(row, Cols.Order, out var orderKey))
            {
                string orderPath = $"{tableKey}[{indexKey}].{orderKey}";
                Engine.Param.TrySetParameter(orderPath,
                    Engine.Param.GetParameterInt("manage_week_count"));
            }
            if (setDate && FindActualColumnKey(row, Cols.TrigWeek, out var trigKey))
            {
                string trigPath = $"{tableKey}[{indexKey}].{trigKey}";
                Engine.Param.TrySetParameter(trigPath,
                    Engine.Param.GetParameterInt("manage_week_count"));
            }

            return setDate;
        }

        /// <summary>
        /// Link{} の TrigWeek 列を取得する（0 = 未セット・エラー）
        /// </summary>
        public int GetLinkTrigWeek(string id)
        {
            // Resolves the row by row key or Id cell. A real 0 in the cell cannot be told apart
            // from the failure cases, and non-integer text such as "3.0" also reads as 0.
            if (string.IsNullOrEmpty(id)) return 0;
            if (Engine == null || Engine.Param == null) return 0;

            if (!TryResolveStructIndexKeyAndRow(Table.Link, id, out _, out var row))
                return 0;

            if (!FindActualColumnKey(row, Cols.TrigWeek, out var actualKey))
                return 0;

            return GetInt(row, actualKey, 0);
        }

        /// <summary>
        /// Returns the smallest positive Food price, or 0 when no price is positive. Example:
        /// prices 0, 300 and 150 give 150; all zeros give 0.
        /// </summary>
        public int GetFoodMinPrice()
        {
            int min = int.MaxValue;
            foreach (var food in GetFoodData())
            {
                if (food.Price > 0 && food.Price < min)
                    min = food.Price;
            }
            return (min != int.MaxValue) ? min : 0;
        }

        /// <summary>
        /// Applies the same rule to Drink prices: non-positive prices are ignored, and 0 means none
        /// was found.
        /// </summary>
        public int GetDrinkMinPrice()
        {
            int min = int.MaxValue;
            foreach (var drink in GetDrinkData())
            {
                if (drink.Price > 0 && drink.Price < min)
                    min = drink.Price;
            }
            return (min != int.MaxValue) ? min : 0;
        }

        // ===== テーブルデータセットメソッド =====
        public bool SetHeroineData(HeroineData data)
        {
            // Writes 19 fields from data back to the Heroine row found by data.Id, either as row
            // key or Id cell. The & chain runs every write even after a failure, and the result is
            // true only if all succeed. Id, Vip and VipCount are read by the getters but are not
            // written here.
            if (string.IsNullOrEmpty(data.Id)) return false;
            if (Engine == null || Engine.Param == null) return false;

            if (!TryResolveStructIndexKeyAndRow(Table.Heroine, data.Id, out var indexKey, out var row))
                return false;

            string tableKey = Table.Heroine.Replace("{}", "");
            return TrySetHeroineField(tableKey, indexKey, row, Cols.Name,       data.Name)
                & TrySetHeroineField(tableKey, indexKey, row, Cols.DisplayName,     data.DisplayName)
                & TrySetHeroineField(tableKey, indexKey, row, Cols.DisplayFullName, data.DisplayFullName)
                & TrySetHeroineField(tableKey, indexKey, row, Cols.AfterCount,      data.AfterCount)
                & TrySetHeroineField(tableKey, indexKey, row, Cols.AfterInterval,   data.AfterInterval)
                & TrySetHeroineField(tableKey, indexKey, row, Cols.Love,            data.Love)
                & TrySetHeroineField(tableKey, indexKey, row, Cols.LovePoint,       data.LovePoint)
                & TrySetHeroineField(tableKey, indexKey, row, Cols.LoveMaxFlg,      data.LoveMaxFlg)
                & TrySetHeroineField(tableKey, indexKey, row, Cols.YoiLine,         data.YoiLine)
                & TrySetHeroineField(tableKey, indexKey, row, Cols.SelectCount,     data.SelectCount)
                & TrySetHeroineField(tableKey, indexKey, row, Cols.MapCount,        data.MapCount)
                & TrySetHeroineField(tableKey, indexKey, row, Cols.FoodSp,          data.FoodSp)
                & TrySetHeroineField(tableKey, indexKey, row, Cols.Game1WinCount,   data.Game1WinCount)
                & TrySetHeroineField(tableKey, indexKey, row, Cols.Game2WinCount,   data.Game2WinCount)
                & TrySetHeroineField(tableKey, indexKey, row, Cols.BirthdayEvent,   data.BirthdayEvent)
                & TrySetHeroineField(tableKey, indexKey, row, Cols.BirthdayPresent, data.BirthdayPresent)
                & TrySetHeroineField(tableKey, indexKey, row, Cols.BirthdayMonth,   data.BirthdayMonth)
                & TrySetHeroineField(tableKey, indexKey, row, Cols.BirthdayWeek,    data.BirthdayWeek)
                & TrySetHeroineField(tableKey, indexKey, row, Cols.PresentCount,    data.PresentCount);
        }

        /// <summary>
        /// Writes only AfterInterval for one heroine and leaves every other cell unchanged.
        /// </summary>
        public bool SetHeroineAfterInterval(string id, bool value)
        {
            if (string.IsNullOrEmpty(id)) return false;
            if (Engine == null || Engine.Param == null) return false;

            if (!TryResolveStructIndexKeyAndRow(Table.Heroine, id, out var indexKey, out var row))
                return false;

            string tableKey = Table.Heroine.Replace("{}", "");
            return TrySetHeroineField(tableKey, indexKey, row, Cols.AfterInterval, value);
        }

        /// <summary>
        /// Finds the real header for wantCol and writes value at Table[indexKey].Header. A missing
        /// header returns false without writing.
        /// </summary>
        private bool TrySetHeroineField<T>(string tableKey, string indexKey, AdvParamStruct row, string wantCol, T value)
        {
            if (!FindActualColumnKey(row, wantCol, out var actual)) return false;
            string path = $"{tableKey}[{indexKey}].{actual}";
            return Engine.Param.TrySetParameter(path, value);
        }

        /// <summary>
        /// Writes ReadFlg of the Schedule row found by row key or Id cell.
        /// </summary>
        public bool SetScheduleReadFlg(string id, bool value)
        {
            if (string.IsNullOrEmpty(id)) return false;
            if (Engine == null || Engine.Param == null) return false;

            if (!TryResolveStructIndexKeyAndRow(Table.Schedule, id, out var indexKey, out var row))
                return false;

            if (!FindActualColumnKey(row, Cols.ReadFlg, out var actualCol))
                return false;

            string tableKey = Table.Schedule.Replace("{}", "");
            string path = $"{tableKey}[{indexKey}].{actualCol}";
            return Engine.Param.TrySetParameter(path, value);
        }

        /// <summary>
        /// Writes ReadFlg of the Manual row found by row key or Id cell.
        /// </summary>
        public bool SetManualReadFlg(string id, bool value)
        {
            if (string.IsNullOrEmpty(id)) return false;
            if (Engine == null || Engine.Param == null) return false;

            if (!TryResolveStructIndexKeyAndRow(Table.Manual, id, out var indexKey, out var row))
                return false;

            if (!FindActualColumnKey(row, Cols.ReadFlg, out var actualCol))
                return false;

            string tableKey = Table.Manual.Replace("{}", "");
            string path = $"{tableKey}[{indexKey}].{actualCol}";
            return Engine.Param.TrySetParameter(path, value);
        }

        /// <summary>
        /// Sets ReadFlg on every Manual row of a View, or of all Views when view is empty, whose
        /// page is visible in the given mode. Unlike GetManualData it ignores Cond, so rows hidden
        /// by their condition are written too. Rows without a ReadFlg column are skipped, and write
        /// results are ignored.
        /// </summary>
        public void SetManualReadFlgByView(string view, bool value, bool isPrologue = false)
        {
            if (Engine == null || Engine.Param == null) return;
            if (!TryGetTbl(Table.Manual, out var tbl)) return;

            string tableKey = Table.Manual.Replace("{}", "");
            foreach (var kvp in tbl.Tbl)
            {
                var row = kvp.Value;
                if (row == null) continue;
                // Uses the same View rule as GetManualData: an empty view matches every row.
                if (!string.IsNullOrEmpty(view) && GetStr(row, Cols.View, "") != view) continue;
                if (!GetManualPageVisible(row, isPrologue)) continue;
                if (!FindActualColumnKey(row, Cols.ReadFlg, out var actualCol)) continue;
                string path = $"{tableKey}[{kvp.Key}].{actualCol}";
                Engine.Param.TrySetParameter(path, value);
            }
        }

        /// <summary>
        /// Writes ReadFlg in the heroine's talk table. idOrIdColumn may be a row key or an Id cell
        /// value.
        /// </summary>
        public bool SetTalkReadFlg(string heroineCode, string idOrIdColumn, bool value)
        {
            if (string.IsNullOrEmpty(idOrIdColumn)) return false;
            if (Engine == null || Engine.Param == null) return false;

            string tableName = ToTalkTableName(heroineCode);

            if (!TryResolveStructIndexKeyAndRow(tableName, idOrIdColumn, out var indexKey, out var row))
                return false;

            if (!FindActualColumnKey(row, Cols.ReadFlg, out var actualCol))
                return false;

            string tableKey = tableName.Replace("{}", "");
            string path = tableKey + "[" + indexKey + "]." + actualCol;

            return Engine.Param.TrySetParameter(path, value);
        }

        /// <summary>
        /// Resets read flags in all three talk tables, in the order A, B, C.
        /// </summary>
        public void ResetAllTalkReadFlg()
        {
            ResetTalkReadFlgForHeroine("A");
            ResetTalkReadFlgForHeroine("B");
            ResetTalkReadFlgForHeroine("C");
        }

        /// <summary>
        /// Clears ReadFlg on read talks of one heroine, except for the Ids in PermanentTalkIds.
        /// Failures are logged and do not stop the loop.
        /// </summary>
        private void ResetTalkReadFlgForHeroine(string heroineCode)
        {
            var list = GetTalkData(heroineCode);
            if (list == null) return;

            foreach (var data in list)
            {
                if (string.IsNullOrEmpty(data.Id)) continue;
                if (!data.ReadFlg) continue;                          // 未読のものは触らない
                if (PermanentTalkIds.Contains(data.Id)) continue;     // 常時トークは戻さない

                bool ok = SetTalkReadFlg(heroineCode, data.Id, false);
                if (!ok)
                {
                    Debug.LogWarning($"[ClubTalk] ReadFlg リセット失敗: Heroine={heroineCode}, TalkId={data.Id}");
                }
            }
        }

        /// <summary>
        /// Writes ShowFlg of the row in the Z{} table found by row key or Id cell.
        /// </summary>
        public bool SetZShowFlg(string id, bool value)
        {
            if (string.IsNullOrEmpty(id)) return false;
            if (Engine == null || Engine.Param == null) return false;

            if (!TryResolveStructIndexKeyAndRow(Table.Z, id, out var indexKey, out var row))
                return false;

            if (!FindActualColumnKey(row, Cols.ShowFlg, out var actualCol))
                return false;

            string tableKey = Table.Z.Replace("{}", "");
            string path = $"{tableKey}[{indexKey}].{actualCol}";

            return Engine.Param.TrySetParameter(path, value);
        }
        /// <summary>
        /// Writes ShowOrder of the row in the Z{} table found by row key or Id cell.
        /// </summary>
        public bool SetZShowOrder(string id, int value)
        {
            if (string.IsNullOrEmpty(id)) return false;
            if (Engine == null || Engine.Param == null) return false;

            if (!TryResolveStructIndexKeyAndRow(Table.Z, id, out var indexKey, out var row))
                return false;

            if (!FindActualColumnKey(row, Cols.ShowOrder, out var actualCol))
                return false;

            string tableKey = Table.Z.Replace("{}", "");
            string path = $"{tableKey}[{indexKey}].{actualCol}";

            return Engine.Param.TrySetParameter(path, value);
        }

        /// <summary>
        /// クラブ開始直前に呼ぶ。SlgItem=true の全アイテムの SlgItemLockUsed を false に戻す。
        /// パラメータ初期化（ParameterInitializer）では触らない。
        /// </summary>
        public bool ResetAllSlgItemLockUsed()
        {
            // Uses each row's dictionary key directly. Only SlgItem rows are touched, and ItemOpen
            // is not checked. Returns true only when at least one SlgItem row exists and every one
            // was written. A table with no SlgItem rows returns false even though nothing failed.
            if (!TryGetTbl(Table.Item, out var tbl)) return false;
            if (tbl == null || tbl.Tbl == null) return false;

            bool hasAny = false;
            bool allOk = true;

            foreach (var kv in tbl.Tbl)
            {
                string indexKey = kv.Key;
                var row = kv.Value;
                if (row == null) continue;

                var data = CreateItemData(row);
                if (!data.SlgItem) continue;   // SlgItem=false はスキップ

                hasAny = true;

                if (!FindActualColumnKey(row, Cols.SlgItemLockUsed, out var actualCol))
                {
                    allOk = false;
                    continue;
                }

                string tableKey = Table.Item.Replace("{}", "");
                string path = $"{tableKey}[{indexKey}].{actualCol}";
                // The engine is checked per row here rather than once up front, so a missing
                // engine marks every SlgItem row as failed.
                bool ok = (Engine != null) && Engine.Param != null
                          && Engine.Param.TrySetParameter(path, false);

                if (!ok) allOk = false;
            }

            return hasAny && allOk;
        }

        /// <summary>
        /// Writes SlgItemLockUsed of one item found by row key or Id cell.
        /// </summary>
        public bool SetSlgItemLockUsed(string id, bool value)
        {
            if (string.IsNullOrEmpty(id)) return false;
            if (Engine == null || Engine.Param == null) return false;

            if (!TryResolveStructIndexKeyAndRow(Table.Item, id, out var indexKey, out var row))
                return false;

            if (!FindActualColumnKey(row, Cols.SlgItemLockUsed, out var actualCol))
                return false;

            string tableKey = Table.Item.Replace("{}", "");
            string path = $"{tableKey}[{indexKey}].{actualCol}";
            return Engine.Param.TrySetParameter(path, value);
        }
        /// <summary>
        /// Shared filter for the item lists. Rows whose ItemOpen is false are always dropped first,
        /// then the predicate decides. A null predicate keeps every open item.
        /// </summary>
        private List<ItemData> GetFilteredItemData(System.Func<ItemData, bool> predicate)
        {
            var result = new List<ItemData>();
            if (!TryGetTbl(Table.Item, out var tbl)) return result;

            foreach (var kv in tbl.Tbl)
            {
                var row = kv.Value;
                if (row == null) continue;

                var data = CreateItemData(row);
                if (!data.ItemOpen) continue;
                

                if (predicate != null && !predicate(data)) continue;

                result.Add(data);
            }

            return result;
        }
        /// <summary>
        /// Reads one Item row into ItemData. SlgShop, ClubPresent and ClubTalk are kept as raw text
        /// because they hold condition expressions that are evaluated later.
        /// </summary>
        private ItemData CreateItemData(AdvParamStruct row)
        {
            return new ItemData
            {
                Name                = GetStr (row, Cols.Name,                ""),
                Id                 = GetStr (row, Cols.Id,                  ""),
                Heroine            = GetStr (row, Cols.Heroine,             ""),
                ItemName           = GetStr (row, Cols.ItemName,            ""),
                Detail             = GetStr (row, Cols.Detail,              ""),
                ItemOpen           = GetBool(row, Cols.ItemOpen,            false),
                SlgItem            = GetBool(row, Cols.SlgItem,             false),
                SlgItemTab         = GetInt (row, Cols.SlgItemTab,          0),
                SlgItemUse         = GetBool(row, Cols.SlgItemUse,          false),
                SlgItemLock        = GetBool(row, Cols.SlgItemLock,         false),
                SlgItemLockUsed    = GetBool(row, Cols.SlgItemLockUsed,     false),

                SlgShop            = GetStr (row, Cols.SlgShop,             ""),
                SlgShopTab         = GetInt(row, Cols.SlgShopTab,          0),
                SlgShopUse         = GetBool(row, Cols.SlgShopUse,          false),
                ClubPresent = GetStr(row, Cols.ClubPresent, ""),
                ClubPresentDetail  = GetStr (row, Cols.ClubPresentDetail,   ""),
                ClubTalk           = GetStr (row, Cols.ClubTalk,            ""),
                ClubTalkDetail     = GetStr (row, Cols.ClubTalkDetail,      ""),

                BuyPrice           = GetInt (row, Cols.BuyPrice,            0),
                SellPrice          = GetInt (row, Cols.SellPrice,           0),
                Num                = GetInt (row, Cols.Num,                 0),
                NumMax             = GetInt (row, Cols.NumMax,              0),
                ResultDetail       = GetStr (row, Cols.ResultDetail,      ""),
                                 ResultType = GetStr (row, Cols.ResultType, ""), 
                Result            = GetStr (row, Cols.Result,              ""),  
                ResultParam = GetStr (row, Cols.ResultParam, ""),  
                ResultValue = GetStr (row, Cols.ResultValue, ""),  
                ResultDialogMessage =GetStr (row, Cols.ResultDialogMessage, ""), 
                ResultSe =GetStr (row, Cols.ResultSe, ""), 
                ResultScenario = GetStr (row, Cols.ResultScenario, "")
                    };
        }

        /// <summary>
        /// 会話系（TalkA/B/C）取得共通：ReadFlg も取る
        /// </summary>
        private List<T> GetTalkInternal<T>(string tableName) where T : struct
        {
            // Builds a TalkData first, then copies it into the requested struct. T must be
            // TalkAData, TalkBData, TalkCData or TalkData itself; for any other struct the
            // unboxing cast (T)p throws InvalidCastException.
            var result = new List<T>();
            if (!TryGetTbl(tableName, out var tbl)) return result;

            foreach (var kv in tbl.Tbl)
            {
                var row = kv.Value; if (row == null) continue;

                // TalkAData/TalkBData/TalkCData が TalkData と同一構造ならそのままキャスト分岐で作る
                object p = new TalkData
                {
                    Name      = GetStr (row, Cols.Name,      ""),
                    Id        = GetStr (row, Cols.Id,        ""),
                    Cond      = GetStr (row, Cols.Cond,      ""),
                    ReadFlg   = GetBool(row, Cols.ReadFlg,   false),
                    Scenario  = GetStr (row, Cols.Scenario,  ""),
                };

                // Tに変換して list に入れる（TalkAData/TalkBData/TalkCData の形に合わせて変換）
                // ※ ここは TalkData と同じ構造として扱う
                if (typeof(T) == typeof(TalkAData)) p = new TalkAData
                {
                    Name      = ((TalkData)p).Name,
                    Id        = ((TalkData)p).Id,
                    Cond      = ((TalkData)p).Cond,
                    ReadFlg   = ((TalkData)p).ReadFlg,
                    Scenario  = ((TalkData)p).Scenario,
                };
                else if (typeof(T) == typeof(TalkBData)) p = new TalkBData
                {
                    Name      = ((TalkData)p).Name,
                    Id        = ((TalkData)p).Id,
                    Cond      = ((TalkData)p).Cond,
                    ReadFlg   = ((TalkData)p).ReadFlg,
                    Scenario  = ((TalkData)p).Scenario,
                };
                else if (typeof(T) == typeof(TalkCData)) p = new TalkCData
                {
                    Name      = ((TalkData)p).Name,
                    Id        = ((TalkData)p).Id,
                    Cond      = ((TalkData)p).Cond,
                    ReadFlg   = ((TalkData)p).ReadFlg,
                    Scenario  = ((TalkData)p).Scenario,
                };

                result.Add((T)p);
            }

            return result;
        }

        /// <summary>
        /// Same pattern for link commands: a LinkCommandData is built, then copied into LinkAData,
        /// LinkBData or LinkCData. T must be one of those or LinkCommandData, or the final unboxing
        /// cast throws InvalidCastException.
        /// </summary>
        private List<T> GetLinkCommandDataInternal<T>(string tableName) where T : struct
        {
            var result = new List<T>();
            if (!TryGetTbl(tableName, out var tbl))
                return result;

            foreach (var kv in tbl.Tbl)
            {
                var row = kv.Value;
                if (row == null) continue;

                object p = new LinkCommandData
                {
                    Id = GetStr(row, Cols.Id, ""),
                    SortOrder = GetInt(row, Cols.SortOrder, 0),
                    Command = GetStr(row, Cols.Command, ""),
                    Message = GetStr(row, Cols.Message, ""),
                    Time = GetStr(row, Cols.Time, ""),
                    WaitTime = GetFloat(row, Cols.WaitTime, 0f),
                    Point = GetInt(row, Cols.Point, 0)
                };

                if (typeof(T) == typeof(LinkAData))
                {
                    p = new LinkAData
                    {
                        Id       = ((LinkCommandData)p).Id,
                        SortOrder= ((LinkCommandData)p).SortOrder,
                        Command  = ((LinkCommandData)p).Command,
                        Message  = ((LinkCommandData)p).Message,
                        Time     = ((LinkCommandData)p).Time,
                        WaitTime = ((LinkCommandData)p).WaitTime,
                        Point    = ((LinkCommandData)p).Point
                    };
                }
                else if (typeof(T) == typeof(LinkBData))
                {
                    p = new LinkBData
                    {
                        Id       = ((LinkCommandData)p).Id,
                        SortOrder= ((LinkCommandData)p).SortOrder,
                        Command  = ((LinkCommandData)p).Command,
                        Message  = ((LinkCommandData)p).Message,
                        Time     = ((LinkCommandData)p).Time,
                        WaitTime = ((LinkCommandData)p).WaitTime,
                        Point    = ((LinkCommandData)p).Point
                    };
                }
                else if (typeof(T) == typeof(LinkCData))
                {
                    p = new LinkCData
                    {
                        Id       = ((LinkCommandData)p).Id,
                        SortOrder= ((LinkCommandData)p).SortOrder,
                        Command  = ((LinkCommandData)p).Command,
                        Message  = ((LinkCommandData)p).Message,
                        Time     = ((LinkCommandData)p).Time,
                        WaitTime = ((LinkCommandData)p).WaitTime,
                        Point    = ((LinkCommandData)p).Point
                    };
                }

                result.Add((T)p);
            }

            return result;
        }

        /// <summary>
        /// Looks the table up by its exact key, braces included, such as "Mission{}". False covers
        /// a missing engine, parameter set, table dictionary or key, and a key mapped to null.
        /// </summary>
        private bool TryGetTbl(string tableName, out AdvParamStructTbl tbl)
        {
            tbl = null;
            if (Engine == null || Engine.Param == null || Engine.Param.StructTbl == null) return false;
            if (!Engine.Param.StructTbl.ContainsKey(tableName)) return false;
            tbl = Engine.Param.StructTbl[tableName];
            return tbl != null;
        }

        /// <summary>
        /// Returns a cell as text. DateTime uses the invariant format, and other values go through
        /// Convert.ToString with the invariant culture, so 1.5 becomes "1.5" on any device. A
        /// missing cell, a null value or a conversion error gives the fallback.
        /// </summary>
        private static string GetStr(AdvParamStruct row, string key, string fallback = "")
        {
            if (row == null || row.Tbl == null || string.IsNullOrEmpty(key)) return fallback;

            if (!row.Tbl.TryGetValue(key, out var p) || p == null) return fallback;

            // ExtractValue may return the wrapper's ToString text when no value member is found,
            // and in that case this method returns that text.
            var obj = ExtractValue(p);
            if (obj == null) return fallback;

            try
            {
                if (obj is DateTime dt) return dt.ToString(CultureInfo.InvariantCulture);
                if (obj is TimeSpan ts) return ts.ToString();
                return Convert.ToString(obj, CultureInfo.InvariantCulture) ?? fallback;
            }
            catch
            {
                return fallback;
            }
        }

        /// <summary>
        /// int列を取得（型/形式が多少ブレても int になるように）
        /// </summary>
        private static int GetInt(AdvParamStruct row, string key, int fallback = 0)
        {
            // Reads a cell as int. Floating-point values are truncated toward zero, so 2.9 gives 2
            // and -2.9 gives -2, and a bool gives 1 or 0. Text must be a plain integer, so "3.5"
            // or "" gives the fallback.
            if (row == null || row.Tbl == null || string.IsNullOrEmpty(key)) return fallback;

            if (!row.Tbl.TryGetValue(key, out var p) || p == null) return fallback;

            var obj = ExtractValue(p);
            if (obj == null) return fallback;

            try
            {
                if (obj is int i) return i;
                if (obj is long l) return (int)l;
                if (obj is float f) return (int)f;
                if (obj is double d) return (int)d;
                if (obj is bool b) return b ? 1 : 0;

                var s = Convert.ToString(obj, CultureInfo.InvariantCulture);
                if (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var v))
                    return v;
            }
            catch { }

            return fallback;
        }
        /// <summary>
        /// float列を取得（string/double/int すべてを吸収）
        /// </summary>
        private static float GetFloat(AdvParamStruct row, string key, float fallback = 0f)
        {
            // Reads a cell as float. Text is parsed with the invariant culture only, so "1.5"
            // works and "1,5" gives the fallback. A bool cell is turned into "True" or "False",
            // which does not parse, so it also gives the fallback.
            if (row == null || row.Tbl == null || string.IsNullOrEmpty(key)) return fallback;

            if (!row.Tbl.TryGetValue(key, out var p) || p == null) return fallback;

            var obj = ExtractValue(p);
            if (obj == null) return fallback;

            try
            {

                // ★ float が来たらここで確定
                if (obj is float f) return f;
                if (obj is double d) return (float)d;

                // もし int で来たら拾う
                if (obj is int i) return (float)i;
                if (obj is long l) return (float)l;

                // ★ 文字列は float.Parse でここで確定
                var s = Convert.ToString(obj, CultureInfo.InvariantCulture);
                if (float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var v))
                    return v;
            }
            catch { }

            return fallback;
        }

        /// <summary>
        /// bool列を取得（TRUE/FALSE, 0/1, true/false のゆれも吸収）
        /// </summary>
        private static bool GetBool(AdvParamStruct row, string key, bool fallback = false)
        {
            // Reads a cell as bool. Numbers count as true when non-zero, and floats need a
            // magnitude above 0.00001. Text accepts true or false in any case, and "1" or "0";
            // anything else, such as "2" or "yes", gives the fallback.
            if (row == null || row.Tbl == null || string.IsNullOrEmpty(key)) return fallback;

            if (!row.Tbl.TryGetValue(key, out var p) || p == null) return fallback;

            var obj = ExtractValue(p);
            if (obj == null) return fallback;

            try
            {
                if (obj is bool b) return b;
                if (obj is int i) return i != 0;
                if (obj is long l) return l != 0;
                if (obj is float f) return Math.Abs(f) > 0.00001f;
                if (obj is double d) return Math.Abs(d) > 0.00001d;

                var s = Convert.ToString(obj, CultureInfo.InvariantCulture);

                if (bool.TryParse(s, out var parsed)) return parsed;

                // "1"/"0"/"TRUE"/"FALSE" と、Excelで真偽はtrue/falseにしてる為そのままをStringへ変換する
                if (string.Equals(s, "1", StringComparison.OrdinalIgnoreCase)) return true;
                if (string.Equals(s, "0", StringComparison.OrdinalIgnoreCase)) return false;
                if (string.Equals(s, "TRUE", StringComparison.OrdinalIgnoreCase)) return true;
                if (string.Equals(s, "FALSE", StringComparison.OrdinalIgnoreCase)) return false;
            }
            catch { }

            return fallback;
        }

        /// <summary>
        /// Finds a row by dictionary key first and by Id cell second. Example: if "3" is both a row
        /// key and another row's Id, the row with key "3" wins. In the Id scan, the first matching
        /// row in enumeration order is taken.
        /// </summary>
        private bool TryResolveStructIndexKeyAndRow(string tableName, string idOrIdColumn, out string indexKey, out AdvParamStruct row)
        {
            indexKey = null;
            row = null;

            if (string.IsNullOrEmpty(idOrIdColumn)) return false;
            if (!TryGetTbl(tableName, out var tbl) || tbl == null || tbl.Tbl == null) return false;

            // ① TalkIdが「tblキー（数字/内部キー）」の場合
            if (tbl.Tbl.ContainsKey(idOrIdColumn))
            {
                indexKey = idOrIdColumn;
                row = tbl.Tbl[idOrIdColumn];
                return row != null;
            }

            // ② TalkIdが「Idカラムの値（H_...）」の場合：行を走査して見つける
            foreach (var kv in tbl.Tbl)
            {
                var r = kv.Value;
                string idv = GetStr(r, Cols.Id, "");
                // Rows whose Id cell cannot be read compare as "" and never match a non-empty id.
                if (idv == idOrIdColumn)
                {
                    indexKey = kv.Key;
                    row = r;
                    return row != null;
                }
            }

            return false;
        }

        /// <summary>
        /// Excel列名が「ReadFlg」でも「ReadFlg 」でも拾えるようにする（完全一致→Trim一致）
        /// </summary>
        private static bool FindActualColumnKey(AdvParamStruct row, string wantColumn, out string actual)
        {
            // After the exact and trimmed passes there is a third, case-insensitive pass, so
            // "readflg" also matches. When several headers match in the same pass, the first in
            // dictionary enumeration order wins.
            actual = null;
            if (row == null || row.Tbl == null) return false;
            if (string.IsNullOrEmpty(wantColumn)) return false;

            // ① 完全一致（最優先・速い）
            if (row.Tbl.ContainsKey(wantColumn))
            {
                actual = wantColumn;
                return true;
            }

            string wantTrim = wantColumn.Trim();

            // ② 空白差の救済（表示揺れ用）
            foreach (var k in row.Tbl.Keys)
            {
                if (k.Trim() == wantTrim)
                {
                    actual = k;
                    return true;
                }
            }

            // ③ 大文字小文字差の救済（最後の防波堤）
            foreach (var k in row.Tbl.Keys)
            {
                if (string.Equals(k.Trim(), wantTrim, StringComparison.OrdinalIgnoreCase))
                {
                    actual = k;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// AdvParamData → 中身のオブジェクト
        /// </summary>
        private static object ExtractValue(AdvParamData data)
        {
            // Unwraps a parameter cell by reflection. For each candidate name it tries a
            // parameterless property, then a field, and returns the first value read, even if that
            // value is null. If none exists, it tries the parameterless methods GetValue,
            // GetObject and ToObject, and finally falls back to ToString. This runs for every cell
            // read.
            if (data == null) return null;

            var t = data.GetType();

            // よくある候補: Value, Data, Obj, Object, Parameter
            foreach (var name in new[] { "Value", "Data", "Obj", "Object", "Parameter" })
            {
                var p = t.GetProperty(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                // Indexers are skipped because GetValue with no index arguments cannot read them.
                if (p != null && p.GetIndexParameters().Length == 0)
                {
                    // If a getter throws, the method moves on to the field of the same name, then
                    // to the next name.
                    try { return p.GetValue(data, null); } catch { }
                }

                var f = t.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (f != null)
                {
                    try { return f.GetValue(data); } catch { }
                }
            }

            // メソッド候補（GetValue / ToObject など）
            foreach (var name in new[] { "GetValue", "GetObject", "ToObject" })
            {
                var m = t.GetMethod(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null);
                if (m != null)
                {
                    try { return m.Invoke(data, null); } catch { }
                }
            }

            // 最後の手段：ToString（型が特殊な場合はここでだめ）
            return data.ToString();
        }

        /// <summary>
        /// Appends the text of every cell of every listed table to sb, with no separators. Tables
        /// are visited in PrewarmTableNames order, and rows and columns in dictionary order.
        /// Strings are appended unchanged, other values go through Convert.ToString with the
        /// invariant culture, and missing tables are skipped.
        /// </summary>
        public void AppendAllCellText(System.Text.StringBuilder sb)
        {
            if (sb == null) return;

            // Only the tables named in PrewarmTableNames are visited; StructTbl entries outside
            // that list are not appended.
            foreach (var tableName in PrewarmTableNames)
            {
                if (!TryGetTbl(tableName, out var tbl) || tbl == null || tbl.Tbl == null)
                    continue;

                foreach (var rowKv in tbl.Tbl) // key= "0","1","KEY_xxx" など
                {
                    var row = rowKv.Value;
                    if (row == null || row.Tbl == null) continue;

                    foreach (var colKv in row.Tbl) // key= 列名
                    {
                        var val = ExtractValue(colKv.Value);
                        if (val == null) continue;

                        // string はそのまま、他は文字列化（Culture固定）
                        if (val is string s) sb.Append(s);
                        else
                        {
                            try { sb.Append(Convert.ToString(val, CultureInfo.InvariantCulture)); }
                            catch { }
                        }
                    }
                }
            }
        }

        // 目安：主要テーブルが「読み込み済み」かどうか
        public bool IsTableReady()
        {
            // Uses the Profile table alone as the readiness signal: true only when it exists and
            // has at least one row. Other tables may still be empty.
            if (!TryGetTbl(Table.Profile, out var t))
                return false;

            return t != null && t.Tbl != null && t.Tbl.Count > 0;
        }
        /// <summary>
        /// Talk Ids skipped by ResetTalkReadFlgForHeroine, so their ReadFlg stays as it is.
        /// Matching against each row's Id cell is exact and case-sensitive.
        /// </summary>
        public static readonly HashSet<string> PermanentTalkIds = new HashSet<string>
        {
            "N0A3-5",   // テレフォン初回お片付け
            "N1A1-1",   // イベント
            "M0A3-1",   /// 途中病気部活
            "M0A1-2",   //ちかちゃんプレゼント渡さない
            "Y0A1-1",   //ハートが割れてる笑顔
        };
        /// <summary>
        /// Keys into Engine.Param.StructTbl, each ending in "{}". Writers strip that suffix to
        /// build paths such as "Item[4].Num", while TryGetTbl needs the full key.
        /// </summary>
        static class Table
        {
            public const string ReadScenario = "ReadScenario{}";
            public const string Heroine      = "Heroine{}";
            public const string Link      = "Link{}";
            public const string LinkA      = "LinkA{}";
            public const string LinkB      = "LinkB{}";
            public const string LinkC      = "LinkC{}";
            public const string Item        = "Item{}";
            public const string Mission   = "Mission{}";
            public const string Job   = "Job{}";
            public const string Drink  = "Drink{}";
            public const string Food  = "Food{}";
            public const string Z  = "Z{}";
            public const string Profile   = "Profile{}";
            public const string Map    = "Map{}";
            public const string Skinship      = "Skinship{}";
            public const string Schedule   = "Schedule{}";
            public const string Manual = "Manual{}";
            public const string TalkA      = "TalkA{}";
            public const string TalkB     = "TalkB{}";
            public const string TalkC      = "TalkC{}";
        }
        // ===== テーブル名一覧 =====
        static readonly string[] PrewarmTableNames =
        {
            Table.ReadScenario,
            Table.Heroine,
            Table.Link,
            Table.LinkA,
            Table.LinkB,
            Table.LinkC,
            Table.Item,
            Table.Mission,
            Table.Job,
            Table.Drink,
            Table.Food,
            Table.Z,
            Table.Profile,
            Table.Map,
            Table.Skinship,
            Table.Schedule,
            Table.Manual,
            Table.TalkA,
            Table.TalkB,
            Table.TalkC,
        };
        // ===== 列名定義（Excelの1行目に合わせて固定） =====
        private static class Cols
        {
            // 共通
            public const string Name = "Name";
            /// <summary>
            /// Header names as they appear in the sheets. Reads use these exact keys, except where
            /// FindActualColumnKey or GetStrLoose resolves them loosely, so a header with a stray
            /// space is found only on those paths.
            /// </summary>
            public const string Id   = "Id";
            public const string Cond = "Cond";
            public const string ClubCond = "ClubCond";
            public const string CountDetail = "CountDetail";
            public const string CondTmp = "CondTmp";
            public const string CondDetail = "CondDetail";
            public const string Detail = "Detail";
            public const string Image = "Image";
            public const string Price = "Price";
            public const string Result = "Result";
            public const string Vip = "Vip";
            public const string Trial = "Trial";

            public const string Month = "Month";
            public const string Week = "Week";

            public const string View    = "View";
            public const string Map      = "Map";
            public const string CountCond  = "CountCond";
            public const string CountCondDetail  = "CountCondDetail";


            // HeroineScenario
            public const string SystemReadFlg   = "SystemReadFlg";
            public const string AlertFlg = "AlertFlg";
            public const string ReadFlg = "ReadFlg";

            // Manual
            public const string Page         = "Page";
            public const string Tutorial    = "Tutorial";     // 読み取り専用: 旧シートフォールバック
            public const string NotTutorial = "NotTutorial";  // 読み取り専用: 旧シートフォールバック
            public const string TutorialPage    = "TutorialPage";
            public const string NotTutorialPage = "NotTutorialPage";

            // Heroine
            public const string DisplayName   = "DisplayName";
            public const string DisplayFullName   = "DisplayFullName";
            public const string AfterCount   = "AfterCount";
            public const string AfterInterval   = "AfterInterval";
            public const string Love      = "Love";
            public const string LovePoint      = "LovePoint";
            public const string LoveMaxFlg      = "LoveMaxFlg";
            
            public const string YoiLine   = "YoiLine";
            public const string SelectCount      = "SelectCount";
            public const string MapCount      = "MapCount";
            public const string FoodSp       = "FoodSp";
            public const string FoodSpId = "FoodSpId";
            public const string Game1WinCount = "Game1WinCount";
            public const string Game2WinCount = "Game2WinCount";
            public const string BirthdayEvent = "BirthdayEvent";
            public const string BirthdayPresent = "BirthdayPresent";
            public const string BirthdayMonth = "BirthdayMonth"; // bool
            public const string BirthdayWeek  = "BirthdayWeek";  // bool
            public const string PresentCount = "PresentCount";
            public const string VipCount = "VipCount";

            // Z拡張
            public const string ShowFlg   = "ShowFlg";
            public const string ResCompFlg   = "ResCompFlg";
            public const string ResSelect   = "ResSelect";
            public const string WeekendReadFlg   = "WeekendReadFlg";
            public const string Heroine      = "Heroine";
            public const string ScreenName      = "ScreenName";
            public const string Date      = "Date";
            public const string Order        = "Order";
            public const string WaitWeek      = "WaitWeek";
            public const string TrigWeek      = "TrigWeek";

            public const string SortOrder = "SortOrder";
            public const string Command   = "Command";
            public const string Message   = "Message";
            public const string Time      = "Time";
            public const string WaitTime  = "WaitTime";
            public const string Point     = "Point";

            // Item
            public const string ItemOpen    = "ItemOpen";
            public const string SlgItem     = "SlgItem";
            public const string SlgItemTab  = "SlgItemTab";
            public const string SlgItemUse  = "SlgItemUse";
            public const string SlgItemLock = "SlgItemLock";
            public const string SlgItemLockUsed = "SlgItemLockUsed";

            public const string SlgShop     = "SlgShop";
            public const string SlgShopTab  = "SlgShopTab";
            public const string SlgShopUse  = "SlgShopUse";
            public const string ClubPresent = "ClubPresent";
            public const string ClubPresentDetail = "ClubPresentDetail";
            public const string ClubTalk        = "ClubTalk";
            public const string ClubTalkDetail  = "ClubTalkDetail";

            public const string BuyPrice    = "BuyPrice";
            public const string SellPrice   = "SellPrice";
            public const string Num         = "Num";
            public const string NumMax      = "NumMax";
            public const string ItemName    = "ItemName";
            public const string ResultType      = "ResultType";
            public const string ResultScenario  = "ResultScenario";
            public const string ResultScenarioCond  = "ResultScenarioCond";
            public const string ResultDialog = "ResultDialog";
            public const string ResultParam = "ResultParam";
            public const string ResultParamA = "ResultParamA";
            public const string ResultParamB = "ResultParamB";
            public const string ResultParamC = "ResultParamC";
            public const string ResultValue     = "ResultValue";
            public const string ResultDialogMessage = "ResultDialogMessage";
            public const string ResultExe        = "ResultExe";
            public const string ResultSe = "ResultSe";

            // Mission
            public const string Status      = "Status";
            public const string Title       = "Title";
            public const string CompleteCond = "CompleteCond";
            public const string CompleteCount = "CompleteCount";
            public const string CompleteParam = "CompleteParam";
            public const string ResultDetail = "ResultDetail";
            public const string ResultDetailExe    = "ResultDetailExe";

            // Job
            public const string Count              = "Count";
            public const string CountMax           = "CountMax";
            public const string CountMaxDetail     = "CountMaxDetail";
            public const string SameDayDone        = "SameDayDone";
            public const string Random             = "Random";

            public const string Action             = "Action";
            public const string BasePrice          = "BasePrice";
            public const string ApplyCond = "ApplyCond";
            public const string ApplyCondDetail  = "ApplyCondDetail";

            public const string ResultStatusBounusParam  = "ResultStatusBounusParam";
            public const string ResultStatusBounusParamDetail  = "ResultStatusBounusParamDetail";
            public const string ResultStatus = "ResultStatus";
            public const string ResultItem = "ResultItem";
            public const string ResultItemNum = "ResultItemNum";
            public const string ResultItemDetail  = "ResultItemDetail";

            // Drink
            public const string Bottle = "Bottle";
            public const string DrinkA = "A";
            public const string DrinkB = "B";
            public const string DrinkC = "C";
            public const string OrderA = "OrderA";
            public const string OrderB = "OrderB";
            public const string OrderC = "OrderC";
            public const string OrderCond   = "OrderCond";
            public const string DrinkName   = "DrinkName";
            public const string Alcohol     = "Alcohol";
            public const string Amount      = "Amount";
            public const string ResultA     = "ResultA";
            public const string ResultB      = "ResultB";
            public const string ResultC      = "ResultC";

            // Food
            public const string FoodName   = "FoodName";
            /// <summary>
            /// Holds the same text as ResultDetail, so both constants read the same column.
            /// </summary>
            public const string ResultDetail_Food = "ResultDetail";
            public const string ResultScenarioA  = "ResultScenarioA";
            public const string ResultScenarioB  = "ResultScenarioB";
            public const string ResultScenarioC  = "ResultScenarioC";

            // Z
            public const string ShowOrder = "ShowOrder";
            public const string Account = "Account";
            public const string Post = "Post";
            public const string PostImage = "PostImage";

            // Profile
            public const string NameText = "NameText";
            /// <summary>
            /// Maps the ProfileData.Profile field to the column headed "Profile".
            /// </summary>
            public const string ProfileText = "Profile";
            public const string Barthday = "Barthday";
            public const string Seiza = "Seiza";
            public const string Blood = "Blood";
            public const string Height = "Height";
            public const string Weight = "Weight";
            public const string Secret1 = "Secret1";
            public const string Secret2 = "Secret2";
            public const string Secret3 = "Secret3";

            // Map
            public const string Spot1 = "Spot1";
            public const string Spot2 = "Spot2";
            public const string SpotShop = "SpotShop";

            // Skinship
            public const string Type = "Type";
            public const string R18 = "R18";
            public const string Border = "Border";
            public const string NextBorder = "NextBorder";
            public const string Tokimeki = "Tokimeki";
            public const string NgLove = "NgLove";
            public const string NgTokimeki = "NgTokimeki";
            public const string Scenario = "Scenario";
            public const string AfterReq = "AfterReq";
            // Talk 選択肢
            public const string SelectA1Text = "SelectA1Text";
            public const string SelectA1Label = "SelectA1Label";
            public const string SelectA1Result = "SelectA1Result";
            public const string SelectA2Text = "SelectA2Text";
            public const string SelectA2Label = "SelectA2Label";
            public const string SelectA2Result = "SelectA2Result";
            public const string SelectA3Text = "SelectA3Text";
            public const string SelectA3Label = "SelectA3Label";
            public const string SelectA3Result = "SelectA3Result";
            public const string SelectB1Text = "SelectB1Text";
            public const string SelectB1Label = "SelectB1Label";
            public const string SelectB1Result = "SelectB1Result";
            public const string SelectB2Text = "SelectB2Text";
            public const string SelectB2Label = "SelectB2Label";
            public const string SelectB2Result = "SelectB2Result";
            public const string SelectB3Text = "SelectB3Text";
            public const string SelectB3Label = "SelectB3Label";
            public const string SelectB3Result = "SelectB3Result";
            public const string SelectC1Text = "SelectC1Text";
            public const string SelectC1Label = "SelectC1Label";
            public const string SelectC1Result = "SelectC1Result";
            public const string SelectC2Text = "SelectC2Text";
            public const string SelectC2Label = "SelectC2Label";
            public const string SelectC2Result = "SelectC2Result";
            public const string SelectC3Text = "SelectC3Text";
            public const string SelectC3Label = "SelectC3Label";
            public const string SelectC3Result = "SelectC3Result";
        }
    }
}
