/*
 * On 2D trigger contact, a DestroyObstacle skill object destroys the touched obstacle's root
 * object; other function types do nothing here.
 */
using UnityEngine;

/// <summary>
/// 有功能的技能物件: DestroyObstacle 會撞毀碰到的障礙物.
/// </summary>
public class FunctionalSkillObject : SkillObject
{
    public enum FunctionTypes
    {
        DestroyObstacle,
    }

    public FunctionTypes FunctionType { get; set; }

    void OnTriggerEnter2D(Collider2D other)
    {
        if (FunctionType != FunctionTypes.DestroyObstacle)
        {
            return;
        }
        ObstacleRoot obstacle = other.GetComponent<ObstacleRoot>();
        // Skips colliders without ObstacleRoot or whose Root is unset or destroyed.
        if (obstacle && obstacle.Root)
        {
            Destroy(obstacle.Root);
        }
    }
}
