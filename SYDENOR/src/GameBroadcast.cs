/*
 * Finds the colliders inside a box or a sphere around a point using Unity's non-allocating overlap
 * queries, then hands the Transform of each hit to a sender. The sender either calls SendMessage
 * or runs a delegate supplied by the caller. Checkers and senders are single static instances that
 * every call reuses: GetBox, GetSphere and GetCustomMessageSender overwrite their fields and
 * return the shared object. A returned checker therefore holds whatever the most recent Get call
 * set. BroadcastMessage and Broadcast both pass through handle_broadcast, which writes every query
 * into one shared 64-slot collider buffer.
 */
using System;
using UnityEngine;

namespace SYDENOR
{
    /// <summary>
    /// 广播消息工具 进行区域查找的碰撞工具 对象工具
    /// </summary>
    public class GameBroadcast
    {
        static BoxGOChecker _boxGOChecker = new BoxGOChecker();
        static SphereGOChecker _sphereGOChecker = new SphereGOChecker();
        static MessageGOSender _msgGOSender = new MessageGOSender();
        static CustomMessageGOSender _customMsgGOSender = new CustomMessageGOSender();
        /// <summary>
        /// Every overlap query writes into this array, so its contents are replaced on each
        /// broadcast. The NonAlloc queries store at most 64 colliders here, and any further
        /// overlaps are not reported.
        /// </summary>
        public static Collider[] _tempColliders = new Collider[64];

        //====================================================================================
        public class GOChecker
        {
            /// <summary>
            /// This value is passed as Unity's layerMask, so it is a bit mask rather than a layer
            /// index. To hit only layer 8, pass 1 &lt;&lt; 8 = 256, not 8.
            /// </summary>
            public int _layer;

            public virtual void InitParams() { }
            public virtual int OnOverlapTest(Vector3 pos, Collider[] _result) { return 0; }
        }

        public class GOSender
        {
            public virtual void OnSendMessage(Transform trans) { }
        }

        //================
        // gochecker
        public class BoxGOChecker : GOChecker
        {
            /// <summary>
            /// These are half extents: (1, 1, 1) tests a box 2 units wide on each axis, centred on
            /// the query position.
            /// </summary>
            public Vector3 _halfSize;
            public Quaternion _rotation;

            public override int OnOverlapTest(Vector3 pos, Collider[] _result)
            {
                return Physics.OverlapBoxNonAlloc(pos, _halfSize, _result, _rotation, _layer);
            }
        }

        public class SphereGOChecker : GOChecker
        {
            public float _radius;

            public override int OnOverlapTest(Vector3 pos, Collider[] _result)
            {
                return Physics.OverlapSphereNonAlloc(pos, _radius, _result, _layer);
            }
        }

        // gosender
        public class MessageGOSender : GOSender
        {
            public string _message;
            public object[] _args;

            public override void OnSendMessage(Transform trans)
            {
                trans.SendMessage(_message, _args);
            }
        }

        public class CustomMessageGOSender : GOSender
        {
            public Action<Transform> _onHandleMessage;

            public override void OnSendMessage(Transform trans)
            {
                // The delegate must already be set, for example through GetCustomMessageSender,
                // before a broadcast reaches this sender.
                _onHandleMessage(trans);
            }
        }

        //====================================================================================
        private static int handle_broadcast(Vector3 pos, GOChecker checker, GOSender sender, Func<Transform, bool> filter = null)
        {
            // The checker fills the shared buffer and returns how many slots are valid. Only those
            // first curSize entries are walked, and entries past that may be left over from
            // earlier queries.
            int curSize = checker.OnOverlapTest(pos, _tempColliders);

            for (int i = 0; i < curSize; i++)
            {
                var trans = _tempColliders[i].transform;
                // The filter excludes objects: returning true skips that Transform, and returning
                // false or passing no filter sends the message.
                if (filter == null || !filter(trans))
                {
                    sender.OnSendMessage(trans);
                }
            }

            // The returned count includes hits that the filter skipped, so it is the number of
            // overlaps, not the number of messages sent.
            return curSize;
        }

        //===========================================
        static public BoxGOChecker GetBox(Vector3 halfSize, Quaternion rotation, int layer)
        {
            // The shared box checker is overwritten here, so two boxes obtained one after the
            // other are the same object and hold the last parameters given.
            _boxGOChecker._halfSize = halfSize;
            _boxGOChecker._rotation = rotation;
            _boxGOChecker._layer = layer;
            return _boxGOChecker;
        }

        static public BoxGOChecker GetBox(Vector3 halfSize, int layer)
        {
            _boxGOChecker._halfSize = halfSize;
            // With the identity rotation, the box is aligned to the world axes.
            _boxGOChecker._rotation = Quaternion.identity;
            _boxGOChecker._layer = layer;
            return _boxGOChecker;
        }

        static public void BroadcastMessage(Vector3 pos, BoxGOChecker box, Func<Transform, bool> filter, string msg, params object[] args)
        {
            // The whole args array is passed to SendMessage as its single value argument, so the
            // receiving method gets one object[] parameter.
            _msgGOSender._message = msg;
            _msgGOSender._args = args;
            handle_broadcast(pos, box, _msgGOSender, filter);
        }

        //===========================================
        static public SphereGOChecker GetSphere(float radius, int layer)
        {
            // The sphere checker is shared in the same way as the box checker, so each call
            // replaces the radius and mask it had before.
            _sphereGOChecker._radius = radius;
            _sphereGOChecker._layer = layer;
            return _sphereGOChecker;
        }

        static public void BroadcastMessage(Vector3 pos, SphereGOChecker sphere, Func<Transform, bool> filter, string msg, params object[] args)
        {
            _msgGOSender._message = msg;
            _msgGOSender._args = args;
            handle_broadcast(pos, sphere, _msgGOSender, filter);
        }

        // CustomMessage
        static public CustomMessageGOSender GetCustomMessageSender(Action<Transform> handle)
        {
            // Only one custom handler is held at a time; a later call replaces the handler for
            // every holder of the returned sender.
            _customMsgGOSender._onHandleMessage = handle;
            return _customMsgGOSender;
        }

        // GenericMessage
        static public void Broadcast(Vector3 pos, GOChecker checker, Func<Transform, bool> filter, GOSender sender)
        {
            // Any checker can be paired with any sender here, including the shared instances or
            // separately constructed ones.
            handle_broadcast(pos, checker, sender, filter);
        }
    }
}
