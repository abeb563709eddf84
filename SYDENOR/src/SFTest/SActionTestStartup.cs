/*
 * Test script that builds three SActions handlers in Start and steps all three, in order, every
 * frame from Update. The first chains three one-shot prints. The second runs a staged action with
 * enter, update and exit callbacks, followed by a one-shot print. The third prints and then pauses
 * the second handler.
 */
using UnityEngine;
using SYDENOR;

namespace SFTest
{
    public class SActionTestStartup : MonoBehaviour
    {


        SActions.ActionsHandler _handler1;
        SActions.ActionsHandler _handler2;
        SActions.ActionsHandler _handler3;

        // Use this for initialization
        void Start ()
        {


            _handler1 = SActions.CreateActions(
                 SActions.CreateActionOnce(() =>
                {
                    SLog.Print("test 1");
                }),
                 SActions.CreateActionOnce(() =>
                {
                    SLog.Print("test 2");
                }),
                           SActions.CreateActionOnce(() =>
                {
                    SLog.Print("test 3 over >>>> ");
                })
                );


            // The lambdas below capture this counter. The update callback sees 1 on its first
            // call, prints and returns false, then sees 2 and returns true without printing.
            int test = 0;
            _handler2 = SActions.CreateActions(true,
                           SActions.CreateAction(() =>
                           {
                               SLog.Print("enter 2");
                           },
                   () =>
                            {
                                test++;
                                if(test >= 2)
                                {
                                    return true;
                                }
                                SLog.Print("update ");
                                return false;
                            }, (cancel) =>
                            {
                                SLog.Print("exit ");
                                // Resetting the counter makes a later run again take two update
                                // calls.
                                test = 0;
                            }
                            ),
               SActions.CreateActionOnce(() =>
                       {
                           SLog.Print("over 2");
                       })
                      );

            _handler3 = SActions.CreateActions(
                           SActions.CreateActionOnce(() =>
                           {
                               SLog.Print("wait frame >>> ");
                           }),
               SActions.CreateActionOnce(() =>
                            {
                                // handler3 is stepped after handler2 each frame, so whatever Pause
                                // does can first show in handler2's next Update.
                                _handler2.Pause();
                            })
                       );





        }

        // Update is called once per frame
        void Update () {
            _handler1.Update();
            _handler2.Update();
            _handler3.Update();
        }
    }


}
