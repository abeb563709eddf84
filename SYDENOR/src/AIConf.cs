/*
 * Editable asset, created from the SF/AIConf asset menu, that holds four layer-name strings with
 * their default values.
 */
using UnityEngine;

namespace SYDENOR
{
    [CreateAssetMenu(menuName="SF/AIConf")]
    public class AIConf : ScriptableObject
    {


        // Layers
        public string LayerEnemy = "Enemy";
        public string LayerPlayer = "Player";
        public string LayerSearchTarget = "SearchTarget";
        public string LayerInteraction = "Interact";

    }
}
