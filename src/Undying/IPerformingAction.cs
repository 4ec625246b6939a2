using UnityEngine;

namespace Undying
{
    /// <summary>
    /// 演出定点动作 <see cref="ActionAnchorBehaviour"/>
    /// </summary>
    public interface IPerformingAction
    {
        (Vector3, Vector3, float) ActionAnchor { get; }
           //锚点手动设置成角色应该出现的位置
        float MoveSpeed { get; }//移动速度
        /// <summary>
        /// When true, the destination is expected to be re-issued every update instead of set once.
        /// </summary>
        bool SetDestinationContinuously { get; }//是否需要持续寻路 

    }
}
