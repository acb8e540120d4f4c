/*
 * Runs a Monte Carlo simulation of random unlocks over three rarity pools, each held as a list of
 * booleans, and averages the results into Inspector fields. Start launches RepeatUnlockAll, which
 * runs one full simulation and then calls AddAndRestart 500 times; each call records the finished
 * run's totals, resets the counters and flags, and runs the next. UnlockAll and the UnlockNew
 * coroutines never yield a value, so StartCoroutine runs each to completion at once, and every run
 * finishes before the fixed-update wait and the averaging.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Calculate_Unlocks : MonoBehaviour
{
    public float NumberOfUnlocksAverage;
    public float CommonDuplicateAverage;
    public float EpicDuplicateAverage;
    public string bla;

    public float TotalAt50;
    public float CommonsAt50Average;
    public float EpicsAt50Average;
    public float LegendarysAt50Average;
    public float CommonDuplicateAt50Average;
    public float EpicDuplicateAt50Average;
    public string blaa;

    public float TotalAt100;
    public float CommonsAt100Average;
    public float EpicsAt100Average;
    public float LegendarysAt100Average;
    public float CommonDuplicateAt100Average;
    public float EpicDuplicateAt100Average;

    public List<int> ListNumberUnlocks;
    public List<int> ListCommonsDuplicate;
    public List<int> ListEpicsDuplicate;


    public List<int> CommonsAt50;
    public List<int> EpicsAt50;
    public List<int> LegendarysAt50;
    public List<int> CommonDuplicateAt50;
    public List<int> EpicDuplicateAt50;


    public List<int> CommonsAt100;
    public List<int> EpicsAt100;
    public List<int> LegendarysAt100;
    public List<int> CommonDuplicateAt100;
    public List<int> EpicDuplicateAt100;


    /// <summary>
    /// Per-slot unlocked flags; their lengths set the pool sizes and ClearList keeps them, so they
    /// must be sized in the Inspector.
    /// </summary>
    public List<bool> CWCommon;
    public List<bool> CWEpic;
    public List<bool> CWLegendary;

    /// <summary>
    /// Cumulative thresholds against Random.value: below ChanceCommon is common, below ChanceEpic
    /// is epic, otherwise legendary.
    /// </summary>
    public float ChanceEpic;
    public float ChanceCommon;

    /// <summary>
    /// Repeats allowed in a row per rarity before the next repeat is turned into a forced new
    /// unlock; not applied during the first five unlocks.
    /// </summary>
    public int NotMoreDuplicateThanThisNumber;

    /// <summary>
    /// Streak counters for that rule, reset only on a forced unlock; CommonDuplicate and
    /// EpicDuplicate hold the per-run totals.
    /// </summary>
    int DuplicateCommon;
    int DuplicateEpic;
    public int NumberOfUnlocks;
    public int CommonDuplicate;
    public int EpicDuplicate;


    void Start()
    {
        StartCoroutine(RepeatUnlockAll());
    }


    IEnumerator RepeatUnlockAll()
    {
        StartCoroutine(UnlockAll());
        // Each iteration stores the run that just ended and starts another, so ListNumberUnlocks
        // gets 500 entries while the totals of the last started run stay in the fields.
        for (int i = 0; i < 500; i++)
        {
            AddAndRestart();
        }
        yield return new WaitForFixedUpdate();

        NumberOfUnlocksAverage = GetAverage(NumberOfUnlocksAverage, ListNumberUnlocks);
        CommonDuplicateAverage = GetAverage(CommonDuplicateAverage, ListCommonsDuplicate);
        EpicDuplicateAverage = GetAverage(EpicDuplicateAverage, ListEpicsDuplicate);

        CommonsAt50Average = GetAverage(CommonsAt50Average, CommonsAt50);
        EpicsAt50Average = GetAverage(EpicsAt50Average, EpicsAt50);
        LegendarysAt50Average = GetAverage(LegendarysAt50Average, LegendarysAt50);
        CommonDuplicateAt50Average = GetAverage(CommonDuplicateAt50Average, CommonDuplicateAt50);
        EpicDuplicateAt50Average = GetAverage(EpicDuplicateAt50Average, EpicDuplicateAt50);

        CommonsAt100Average = GetAverage(CommonsAt100Average, CommonsAt100);
        EpicsAt100Average = GetAverage(EpicsAt100Average, EpicsAt100);
        LegendarysAt100Average = GetAverage(LegendarysAt100Average, LegendarysAt100);
        CommonDuplicateAt100Average = GetAverage(CommonDuplicateAt100Average, CommonDuplicateAt100);
        EpicDuplicateAt100Average = GetAverage(EpicDuplicateAt100Average, EpicDuplicateAt100);

        TotalAt50 = CommonsAt50Average + EpicsAt50Average + LegendarysAt50Average;
        TotalAt100 = CommonsAt100Average + EpicsAt100Average + LegendarysAt100Average;
    }

    /// <summary>
    /// Adds every entry to the incoming value, then divides by the count, so the field's current
    /// value is part of the sum: starting at 0 with [2, 4] gives 3. An empty list divides by zero,
    /// giving NaN or infinity.
    /// </summary>
    float GetAverage(float average, List<int> list)
    {
        for (int i = 0; i < list.Count; i++)
        {
            average += list[i];
        }
        average /= list.Count;
        return average;
    }

    void AddAndRestart()
    {
        ListNumberUnlocks.Add(NumberOfUnlocks);
        ListCommonsDuplicate.Add(CommonDuplicate);
        ListEpicsDuplicate.Add(EpicDuplicate);

        NumberOfUnlocks = 0;
        CommonDuplicate = 0;
        EpicDuplicate = 0;

        DuplicateCommon = 0;
        DuplicateEpic = 0;

        ClearList(CWCommon);
        ClearList(CWEpic);
        ClearList(CWLegendary);

        StartCoroutine(UnlockAll());
    }

    /// <summary>
    /// Resets flags in place so pool sizes stay the same.
    /// </summary>
    void ClearList(List<bool> list)
    {
        for (int i = 0; i < list.Count; i++)
        {
            list[i] = false;
        }
    }

    /// <summary>
    /// Draws one unlock, then starts itself again while any slot in any pool is still locked, so a
    /// run ends only when every slot is unlocked and NumberOfUnlocks holds the draws it took.
    /// </summary>
    IEnumerator UnlockAll()
    {
        UnlockCharaOrWeapon();
        for (int i = 0; i < CWCommon.Count; i++)
        {
            if (CWCommon[i] == false)
            {
                StartCoroutine(UnlockAll());
                yield break;
            }
        }

        for (int i = 0; i < CWEpic.Count; i++)
        {
            if (CWEpic[i] == false)
            {
                StartCoroutine(UnlockAll());
                yield break;
            }
        }

        for (int i = 0; i < CWLegendary.Count; i++)
        {
            if (CWLegendary[i] == false)
            {
                StartCoroutine(UnlockAll());
                yield break;
            }
        }
    }

    /// <summary>
    /// Unlocks the first locked slot in the given list; if none, counts a duplicate for the common
    /// or epic list and nothing for any other list.
    /// </summary>
    IEnumerator UnlockNew(List<bool> list)
    {
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i] == false)
            {
                list[i] = true;
                yield break;
            }
        }

        if (list == CWCommon)
        {
            CommonDuplicate++;
            yield break;
        }

        else if (list == CWEpic)
        {
            EpicDuplicate++;
            yield break;
        }
    }

    /// <summary>
    /// Forced common unlock: first locked common slot, or a counted common duplicate when all are
    /// unlocked.
    /// </summary>
    IEnumerator UnlockNewCommon()
    {
        for (int i = 0; i < CWCommon.Count; i++)
        {
            if (CWCommon[i] == false)
            {
                CWCommon[i] = true;
                yield break;
            }
        }

        CommonDuplicate++;
        yield break;
    }

    /// <summary>
    /// Falls back from epic to the first locked common slot; only when both pools are full is an
    /// epic duplicate counted.
    /// </summary>
    IEnumerator UnlockNewEpic()
    {
        for (int i = 0; i < CWEpic.Count; i++)
        {
            if (CWEpic[i] == false)
            {
                CWEpic[i] = true;
                yield break;
            }
        }

        for (int i = 0; i < CWCommon.Count; i++)
        {
            if (CWCommon[i] == false)
            {
                CWCommon[i] = true;
                yield break;
            }
        }

        EpicDuplicate++;
        yield break;
    }

    /// <summary>
    /// Falls back legendary, then epic, then common; with all full it only prints a message and
    /// counts nothing.
    /// </summary>
    IEnumerator UnlockNewLegendary()
    {
        for (int i = 0; i < CWLegendary.Count; i++)
        {
            if (CWLegendary[i] == false)
            {
                CWLegendary[i] = true;
                yield break;
            }
        }

        for (int i = 0; i < CWEpic.Count; i++)
        {
            if (CWEpic[i] == false)
            {
                CWEpic[i] = true;
                yield break;
            }
        }

        for (int i = 0; i < CWCommon.Count; i++)
        {
            if (CWCommon[i] == false)
            {
                CWCommon[i] = true;
                yield break;
            }
        }

        print("WHAAAAAAT");
        yield break;
    }

    /// <summary>
    /// Draws one unlock and applies it. With ChanceCommon 0.7 and ChanceEpic 0.95, a roll of 0.8
    /// picks epic and 0.97 picks legendary. A random slot that is already unlocked counts as a
    /// duplicate unless the streak limit is reached after the fifth unlock.
    /// </summary>
    void UnlockCharaOrWeapon()
    {
        NumberOfUnlocks++;

        float probability = Random.value;

        if (probability < ChanceCommon)
        {
            int indexCommon = Random.Range(0, CWCommon.Count);

            if (CWCommon[indexCommon] == false)
            {
                CWCommon[indexCommon] = true;
            }
            else
            {
                // With NotMoreDuplicateThanThisNumber 2, the first two common repeats after unlock
                // 5 count as duplicates and the third becomes a forced new unlock that resets the
                // streak; fresh draws between them do not reset it.
                if (DuplicateCommon < NotMoreDuplicateThanThisNumber || NumberOfUnlocks <= 5)
                {
                    DuplicateCommon++;
                    CommonDuplicate++;
                }
                else
                {
                    StartCoroutine(UnlockNewCommon());
                    DuplicateCommon = 0;
                }
            }
        }
        else if (probability < ChanceEpic)
        {
            int indexEpic = Random.Range(0, CWEpic.Count);

            if (CWEpic[indexEpic] == false)
            {
                CWEpic[indexEpic] = true;
            }
            else
            {
                if (DuplicateEpic < NotMoreDuplicateThanThisNumber || NumberOfUnlocks <= 5)
                {
                    DuplicateEpic++;
                    EpicDuplicate++;
                }
                else
                {
                    StartCoroutine(UnlockNewEpic());
                    DuplicateEpic = 0;
                }
            }
        }
        else
        {
            int indexLegendary = Random.Range(0, CWLegendary.Count);


            if (CWLegendary[indexLegendary] == false)
            {
                CWLegendary[indexLegendary] = true;
            }
            else
            {
                // Legendary repeats have no duplicate allowance and always take the fallback
                // chain.
                StartCoroutine(UnlockNewLegendary());
            }
        }

        // Snapshots at the 15th and 100th draw of a run; a run that finishes earlier adds nothing,
        // so these lists can be shorter than the run count.
        if (NumberOfUnlocks == 15)
        {
            CommonsAt50.Add(GetNumberOf(CWCommon));
            EpicsAt50.Add(GetNumberOf(CWEpic));
            LegendarysAt50.Add(GetNumberOf(CWLegendary));
            CommonDuplicateAt50.Add(CommonDuplicate);
            EpicDuplicateAt50.Add(EpicDuplicate);
        }
        if (NumberOfUnlocks == 100)
        {
            CommonsAt100.Add(GetNumberOf(CWCommon));
            EpicsAt100.Add(GetNumberOf(CWEpic));
            LegendarysAt100.Add(GetNumberOf(CWLegendary));
            CommonDuplicateAt100.Add(CommonDuplicate);
            EpicDuplicateAt100.Add(EpicDuplicate);
        }
    }

    /// <summary>
    /// Counts unlocked slots.
    /// </summary>
    int GetNumberOf(List<bool> list)
    {
        int number = 0;
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i] == true)
            {
                number++;
            }
        }
        return number;
    }

}
