using System;
using System.Collections.Generic;
using UnityEngine;
using Grid.OldModularGrid;
using Games.RTR2._Scripts.Grid;

#if UNITY_EDITOR
using UnityEditor;
#endif

//A container CLASS for multiple reels and their control. It implements all the suitable methods for reel operation and handles all easing functions throughout the reels.
public class ReelContainer : MonoBehaviour
{
    //Vars
    //arrays   
    public Reel[] reels;
    public BounceEasing easing;
    public List<int> stopPointsRow1;
    public List<int> stopPointsRow2;
    public List<int> stopPointsRow3;

    //events
    public event Action OnReelsStop;

    [SerializeField] private BaseModularGridReveal baseModularGridReveal;
    public static System.Action OnReelsStart;
    public bool IsWinLineActive { get => isWinLineActive; set => isWinLineActive = value; }
    public bool IsReelsSpinningStatus { get => isReelsSpinningStatus; set => isReelsSpinningStatus = value; }
    public bool IsBaseModuleReelStatus { get => isBaseModuleReelStatus; set => isBaseModuleReelStatus = value; }
    [SerializeField] RTR_WinLine rtrWinlineRef;
    bool isWinLineActive;
    bool isReelsSpinningStatus;
    bool isBaseModuleReelStatus;
    [SerializeField] GameSpinType revealSpinType;

    [SerializeField] MainButtonBar mainBtnBar;
    [SerializeField] GenericButton playBtn;
    [SerializeField] GenericButton stopBtn;

    private void OnEnable()
    {
        baseModularGridReveal.RevealSymbolData += SetSymbolIndex;
        mainBtnBar.OnPlayActionEvent += SpinTheReel;
        playBtn.onClick.AddListener(StartTheReel);
    }

    private void OnDisable()
    {
        baseModularGridReveal.RevealSymbolData -= SetSymbolIndex;
        mainBtnBar.OnPlayActionEvent -= SpinTheReel;
        playBtn.onClick.RemoveListener(StartTheReel);
    }

    void Start()
    {
        IsWinLineActive = false;
        IsBaseModuleReelStatus = false;
    }

    void SpinTheReel()
    {
        IsReelsSpinningStatus = true;
    }

    public void StopBtnEvent()
    {
        if (playBtn.Disabled)
        {
            if (CheckReelSpinning())
            {
                for (int i = 0; i < reels.Length; i++)
                {
                    reels[i].ForceStop();
                }
                ToggleTheReelEvent();
                ToggleStopButtonStatus(false);
            }
        }
    }

    public void ToggleTheReelEvent()
    {
        if (playBtn.Disabled)
        {
            if (CheckReelSpinning())
            {
                StopTheReel();
            }
        }
    }

    public void StopTheReel()
    {
        if (revealSpinType.RevealSpinType != RevealSpinType.Reel) { print("..CASCADE SPIN..."); return; }
        StateManagement.Instance?.ChangeState(GameStateMy.STOP);
        StateManagement.Instance?.ClearStopReel();
        StopReels();
        StateManagement.Instance?.ChangeState(GameStateMy.WIN);
    }

    [ContextMenu("START THE REEL")]
    public void StartTheReel()
    {
        if (revealSpinType.RevealSpinType != RevealSpinType.Reel) { print("..CASCADE SPIN..."); return; }
        if (!CheckReelSpinning())
        {
            rtrWinlineRef?.Cleanup();
            StateManagement.Instance?.ChangeState(GameStateMy.START);
            StartReels();
        }
    }

    void ToggleStopButtonStatus(bool isActive)
    {
    }

    public bool CheckReelSpinning()
    {
        bool isSpinning = false;
        for (int i = 0; i < reels.Length; i++)
        {
            isSpinning = reels[i].isReelSpinning();
            if (isSpinning) { break; }
        }
        return isSpinning;
    }

    void StartReels()
    {
        OnReelsStart?.Invoke();
        IsWinLineActive = false;
        IsBaseModuleReelStatus = false;
        for (int i = 0; i < reels.Length; i++)
        {
            reels[i].ManualStopByUser(false);
            reels[i].StartReelSpin();
            reels[i].SetEasing((int)easing);
        }
    }

    void StopReels()
    {
        for (int i = 0; i < reels.Length; i++)
        {
            reels[i].StopTheWheel();
            reels[i].ManualStopByUser(true);
        }
    }

    public void SetSymbolIndex(int index, SymbolType symbolType)
    {
        int rowIndex = (index / 5);
        int columnIndex = (index % 5);
        int symbolIndex = ConvertTheSymbolToIndex(symbolType);
        switch (rowIndex)
        {
            case 0:
                stopPointsRow1[columnIndex] = symbolIndex;
                break;
            case 1:
                stopPointsRow2[columnIndex] = symbolIndex;
                break;
            case 2:
                stopPointsRow3[columnIndex] = symbolIndex;
                break;
            default:
                break;
        }
    }

    int ConvertTheSymbolToIndex(SymbolType symbolType)
    {
        if (System.Enum.TryParse(symbolType.ToString().ToLower(), out SlotSymbols result))
        {
            return (int)result;
        }
        else
        {
            return -1;
        }
    }

    public void ShowWinLines()
    {
        if (rtrWinlineRef == null) { return; }
        if (!IsWinLineActive)
        {
            IsWinLineActive = true;
            rtrWinlineRef.ShowWinLineData();
        }
    }

    public void CheckForAllReelSpinStatus()
    {
        if (ValidateAllReelsSpinCompletes()) { IsReelsSpinningStatus = false; }

        if (!IsReelsSpinningStatus)
        {
            BaseModuleStopReelTheReel();
        }
    }

    public void CheckForAllReelSpinStatusForWinlines()
    {
        if (ValidateAllReelsSpinCompletes())
        {
            ShowWinLines();
        }
    }

    public bool ValidateAllReelsSpinCompletes()
    {
        bool condition = true;
        for (int i = 0; i < reels.Length; i++)
        {
            if (reels[i].IsReelSpinningStatus)
            {
                condition = false;
                break;
            }
        }
        return condition;
    }

    public void BaseModuleStopReelTheReel()
    {
        if (!IsBaseModuleReelStatus)
        {
            IsBaseModuleReelStatus = true;
            baseModularGridReveal.StopTheReel();
            ToggleStopButtonStatus(false);
        }
    }
}
