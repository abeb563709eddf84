/*
 * Collects transforms that pass a list of conditions, then hands the collected set to batch-step
 * assets. Catch walks its own subtree, the listed roots or every loaded scene root through
 * SCatchUtils.CatchAllChildren. It filters each visited transform with FilterFunc_Catch and stores
 * the hits in _results. Batch steps read _results from the catcher they receive, so on Awake the
 * optional Catch runs before the steps flagged to run at startup.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SYDENOR
{
    public class SCatcher : MonoBehaviour
    {
        public enum CatchType
        {
            Children,
            SpecifiedTransform,
            SceneRoot,
        }
        public enum CatchCondType
        {
            ByTag,
            ByName,
            NameStartWith,
            NameContains,
            ByUnityComponent,
            ByUIComponent,
            ByCustomComponent,
            None,
        }
        /// <summary>
        /// One filter rule. _type picks which check runs, and _argString holds the name, tag,
        /// prefix, substring or type name that check uses.
        /// </summary>
        [System.Serializable]
        public class CatchCond
        {
            public CatchCondType _type;
            public string _argString;
            public string _argString_Assembly;
            /// <summary>
            /// Cache of the resolved type for the component checks. It isn't serialized, and
            /// SCatcher.Catch clears it so each catch looks the type up again.
            /// </summary>
            [System.NonSerialized]
            public System.Type _temp_type;

            /// <summary>
            /// Stores the assembly's simple name and the type's full name; the ByCustomComponent
            /// case passes both to SReflectUtils.GetTypeFromAssembly.
            /// </summary>
            public void inject_type(System.Type type)
            {
                _argString_Assembly = type.Assembly.GetName().Name;
                _argString = type.FullName;
            }

            /// <summary>
            /// Returns true unless the selected check fails; None and unlisted values let every
            /// target pass.
            /// </summary>
            public bool CheckCond(Transform target)
            {
                bool suc = true;
                switch (_type)
                {
                    case CatchCondType.ByName:
                        if (_argString != target.name)
                        {
                            suc = false;
                        }
                        break;
                    case CatchCondType.ByTag:
                        if (!target.CompareTag(_argString))
                        {
                            suc = false;
                        }
                        break;
                    case CatchCondType.NameStartWith:
                        if (!target.name.StartsWith(_argString))
                        {
                            suc = false;
                        }
                        break;
                    case CatchCondType.NameContains:
                        if (!target.name.Contains(_argString))
                        {
                            suc = false;
                        }
                        break;
                    case CatchCondType.ByUnityComponent:
                        // The lookup is cached for the rest of the catch. A name that resolves to
                        // null is looked up again for every target, because a null result is never
                        // cached.
                        if (_temp_type == null)
                        {
                            _temp_type = SReflectUtils.GetUnityType(_argString);
                        }
                        if (_temp_type == null)
                        {
                            suc = false;
                        }
                        else
                        {
                            if (target.GetComponent(_temp_type) == null)
                            {
                                suc = false;
                            }
                        }
                        break;
                    case CatchCondType.ByUIComponent:
                        if (_temp_type == null)
                        {
                            _temp_type = SReflectUtils.GetUnityUIType(_argString);
                        }
                        if (_temp_type == null)
                        {
                            suc = false;
                        }
                        else
                        {
                            if (target.GetComponent(_temp_type) == null)
                            {
                                suc = false;
                            }
                        }
                        break;
                    case CatchCondType.ByCustomComponent:

                        if (_temp_type == null)
                        {
                            // With no assembly name stored, the lookup goes by type name alone;
                            // otherwise the assembly name and the type name are both passed.
                            if (string.IsNullOrEmpty(_argString_Assembly))
                            {
                                _temp_type = SReflectUtils.GetCustomType(_argString);
                            }
                            else
                            {
                                _temp_type = SReflectUtils.GetTypeFromAssembly(_argString_Assembly, _argString);
                            }
                        }
                        if (_temp_type == null)
                        {
                            suc = false;
                        }
                        else
                        {

                            if (target.GetComponent(_temp_type) == null)
                            {
                                suc = false;
                            }
                        }
                        break;
                    case CatchCondType.None:
                        break;
                    default:
                        break;
                }
                return suc;
            }
        }
        public CatchType _catchType;
        public bool _recursion;
        public Transform[] _targetRoots;

        /// <summary>
        /// Output of the last Catch, in visit order: each start transform first, then its subtree
        /// depth-first. Batch steps read this array.
        /// </summary>
        public Transform[] _results;

        /// <summary>
        /// Passed as the depth count. 0 keeps only the start transform, 1 adds its direct children,
        /// 2 adds its grandchildren, and so on.
        /// </summary>
        [HeaderAttribute("recursion 为 true有效，可以规定迭代次数")]
        public int _recursion_count = 999;

        /// <summary>
        /// A transform is kept only if every condition passes; a null or empty array keeps
        /// everything visited.
        /// </summary>
        public CatchCond[] _conds;

        public BatchProcessingCell[] _batchProcess;

        /// <summary>
        /// When set, Awake runs Catch before the startup batch steps so they see fresh results
        /// rather than the serialized _results.
        /// </summary>
        public bool _awakeRunCatch;

        private void Awake()
        {
            if (_awakeRunCatch)
            {
                Catch();
            }
            AwakeBatchProcess();
        }

        public void Catch()
        {
            // Clearing the cached types lets a changed _argString take effect on this catch.
            for (int i = 0; i < _conds.Length; i++)
            {
                _conds[i]._temp_type = null;
            }
            List<Transform> ret = new List<Transform>();
            start_catch(ret, FilterFunc_Catch);
            _results = ret.ToArray();
        }

        /// <summary>
        /// SCENE_DEV EXPORTED
        /// </summary>
        public void BatchProcess(int index)
        {
            // The index refers to _batchProcess. A cell with no asset is skipped by the
            // null-conditional call.
            var cell = _batchProcess[index];
            cell._batchProcess?.OnBatchProcessing(this, cell._argStrings, cell._argBool, cell._argFloats);
        }

        public void AwakeBatchProcess()
        {
            if (_batchProcess == null)
            {
                return;
            }
            // Steps run in array order, so a later step sees changes made by an earlier one.
            for (int i = 0; i < _batchProcess.Length; i++)
            {
                if (_batchProcess[i]._awakeExecuteFlag)
                {
                    BatchProcess(i);
                }
            }
        }



        void start_catch(List<Transform> ret, System.Func<Transform, bool> filterFunc)
        {
            // Children starts at this object's own transform, so the catcher itself is tested too.
            // SceneRoot first gathers the roots of all loaded scenes and then walks each one.
            switch (_catchType)
            {
                case CatchType.Children:
                    SCatchUtils.CatchAllChildren(transform, ret, filterFunc, _recursion, _recursion_count);
                    break;
                case CatchType.SpecifiedTransform:
                    for (int i = 0; i < _targetRoots.Length; i++)
                    {
                        SCatchUtils.CatchAllChildren(_targetRoots[i], ret, filterFunc, _recursion, _recursion_count);
                    }
                    break;
                case CatchType.SceneRoot:
                    List<GameObject> output = new List<GameObject>();
                    GOSearchUtils.GetAllSceneRootNode(output);
                    for (int i = 0; i < output.Count; i++)
                    {
                        SCatchUtils.CatchAllChildren(output[i].transform, ret, filterFunc, _recursion, _recursion_count);
                    }
                    break;
                default:
                    break;
            }
        }
        bool FilterFunc_Catch(Transform target)
        {
            if (_conds == null || _conds.Length == 0)
            {
                return true;
            }
            bool suc = true;
            // Stops at the first failing condition, so later conditions, and their type lookups,
            // aren't evaluated for that target.
            for (int i = 0; i < _conds.Length; i++)
            {
                if (!_conds[i].CheckCond(target))
                {
                    suc = false;
                    break;
                }
            }
            return suc;
        }

        /// <summary>
        /// Per-step settings. The three argument fields are passed unchanged to OnBatchProcessing
        /// as argString, argBool and argFloats.
        /// </summary>
        [System.Serializable]
        public struct BatchProcessingCell
        {
            public SCatchBatchProcess _batchProcess;
            public bool _awakeExecuteFlag;
            public string _argStrings;
            public bool _argBool;
            public Vector3 _argFloats;
        }
    }

}
