/*
 * Declares shared enums and two interfaces: directions, colors, search detection states, volume
 * events with a receiver callback, search source kinds, and the accessors a search user exposes
 * for its targets, detects, priority, weight, capacity and transform.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SYDENOR
{
	public enum SDirect
	{
		None = 0,
		/// <summary>
		/// Right = 1 through RightDown = 8 go counterclockwise in 45 degree steps, with None = 0
		/// for no direction.
		/// </summary>
		Right = 1,
        RightUp = 2,
		Up = 3,
        LeftUp = 4,
		Left = 5,
        LeftDown =6,
		Down = 7,
		RightDown = 8,

        LR = 9,//左右
        UD = 10,//上下

        /// <summary>
        /// D_0 to D_330 run from 11 to 22, one value per 30 degrees, so the angle is (value - 11) *
        /// 30; for example D_90 = 14 gives 90.
        /// </summary>
        D_0 =11,//角度
        D_30 =12,
        D_60 =13,
        D_90 =14,
        D_120 =15,
        D_150 =16,
        D_180 =17,
        D_210 =18,
        D_240 =19,
        D_270 =20,
        D_300 =21,
        D_330 = 22,
	}

    public enum SColorEnum
    {
        Black = 0,
        Blue = 1,
        Green = 2,
        Red = 3,
        Yellow = 4,
        White = 5,
    }

    public enum SearchDetectState
    {
        None,
        Searching,
        Found,
        Losting,
    }
    public enum SVolumeEvents
    {
        Active,
        Inactive,
    }

    public interface SVolumeReceiver
    {
        void OnVolumeEvent(SVolumeEvents ev, SVolume volume);
    }
    public enum SearchSourceType
    {
        Sight,
        Sound,
        Heat,
        Small
    }

    public interface SearchTargetUser
    {
        float GetPriority();
        int GetCapacity();
        float GetWeight();
        int GetTargetCount();
        SearchTarget GetTarget(int index);
        void AddTarget(SearchTarget target);
        List<SearchTarget> GetTargetList();
        Transform GetTransform();
        List<SearchDetect> GetDetectList();
    }

}
