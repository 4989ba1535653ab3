/*
 * Turns a Unity animation event into an EventData and raises onDragonBoneEvent with it. When
 * nothing is subscribed, the event is ignored. The string parameter is split on '$' into the event
 * name, string parameter and sound, and the int and float parameters are copied as they are.
 */
using System;
using UnityEngine.Events;

namespace Bone2D
{
    [Serializable]
    public class EventData
    {
        public string eventName;
        public string stringParam;
        public int intParam;
        public float floatParam;
        public string sound;
    }

    /// <summary>
    /// DB 动画事件通知
    /// </summary>
    [UnityEngine.DisallowMultipleComponent]
    public class AnimEvent : UnityEngine.MonoBehaviour
    {
        public event Action<EventData> onDragonBoneEvent;

        public void OnAnimEvent(UnityEngine.AnimationEvent evt)
        {
            if (onDragonBoneEvent != null)
            {
                var data = new EventData();
                // A null or empty string leaves eventName, stringParam and sound null.
                if (!string.IsNullOrEmpty(evt.stringParameter)&& evt.stringParameter.Length >0)
                {
                    // For example, "hit$left$slash" gives eventName "hit", stringParam "left" and
                    // sound "slash". Segments after the third are ignored, and an empty segment
                    // leaves its field null.
                    var strs = evt.stringParameter.Split('$');
                    data.eventName = strs[0];
                    if (strs.Length > 1 && !string.IsNullOrEmpty(strs[1]))
                    {
                        data.stringParam = strs[1];
                    }

                    if (strs.Length > 2 && !string.IsNullOrEmpty(strs[2]))
                    {
                        data.sound = strs[2];
                    }
                }

                data.intParam = evt.intParameter;
                data.floatParam = evt.floatParameter;

                onDragonBoneEvent(data);
            }
        }
    }
}
