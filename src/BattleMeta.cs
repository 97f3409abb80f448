/*
 * Holds battle tuning values as static doubles, filled once from the "Battle" configuration when
 * the class is first used.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

/// <summary>
/// Has no instance members; all state is static.
/// </summary>
public class BattleMeta {
    public static double bubblesDropForce;
    public static double baseRemainScore;
    public static double assistantUnlockLevel;
    public static double assistantBombNeedPoint;
    public static double baseRemoveScore;
    public static double dropScore;
    public static double dropScoreSpecial;
    public static double bubblesPasteForce;
    public static double freeMagicItemContinuoursUnusedAlertTimes;
    public static double shootColliderRadius;
    public static double bubbleRadius;
    public static double magicItemRemoveScore;
    public static double assistantBombRemoveScore;
    public static double bubblesCountPerRow;
    public static double assistantBombBubblePoint;
    public static double sideCollisionScore;
    public static double shootSpeed;


    /// <summary>
    /// Runs before the first access to any field, so reading a field always loads the config first;
    /// an exception in ConfigManager or Decode surfaces as TypeInitializationException and leaves
    /// the class unusable.
    /// </summary>
    static BattleMeta() {
        JsonData jsd = ConfigManager.GetConfig("Battle");
        Decode(jsd);
    }
    /// <summary>
    /// Each key is optional and falls back to 0 when absent; present values go through LitJson's
    /// explicit double cast. Public, so decoding another JsonData overwrites every field, resetting
    /// absent ones to 0.
    /// </summary>
    public static void Decode(JsonData jsonData) {                    
        bubblesDropForce = ((IDictionary)jsonData).Contains("bubbles_drop_force")? (double)jsonData["bubbles_drop_force"] : default(double);    
        baseRemainScore = ((IDictionary)jsonData).Contains("base_remain_score") ? (double)jsonData["base_remain_score"] : default(double);     
        assistantUnlockLevel = ((IDictionary)jsonData).Contains("assistant_unlock_level")? (double)jsonData["assistant_unlock_level"] : default(double);    
        assistantBombNeedPoint = ((IDictionary)jsonData).Contains("assistant_bomb_need_point")? (double)jsonData["assistant_bomb_need_point"] : default(double);    
        baseRemoveScore = ((IDictionary)jsonData).Contains("base_remove_score")? (double)jsonData["base_remove_score"] : default(double);     
        dropScore = ((IDictionary)jsonData).Contains("drop_score") ? (double)jsonData["drop_score"] : default(double);     
        dropScoreSpecial = ((IDictionary)jsonData).Contains("drop_score_special") ? (double)jsonData["drop_score_special"] : default(double);    
        bubblesPasteForce = ((IDictionary)jsonData).Contains("bubbles_paste_force") ? (double)jsonData["bubbles_paste_force"] : default(double);     
        freeMagicItemContinuoursUnusedAlertTimes = ((IDictionary)jsonData).Contains("free_magic_item_continuours_unused_alert_times") ? (double)jsonData["free_magic_item_continuours_unused_alert_times"] : default(double);    
        shootColliderRadius = ((IDictionary)jsonData).Contains("shoot_collider_radius")? (double)jsonData["shoot_collider_radius"] : default(double);     
        bubbleRadius = ((IDictionary)jsonData).Contains("bubble_radius")? (double)jsonData["bubble_radius"] : default(double);     
        magicItemRemoveScore = ((IDictionary)jsonData).Contains("magic_item_remove_score")? (double)jsonData["magic_item_remove_score"] : default(double);     
        assistantBombRemoveScore = ((IDictionary)jsonData).Contains("assistant_bomb_remove_score")? (double)jsonData["assistant_bomb_remove_score"] : default(double);     
        bubblesCountPerRow = ((IDictionary)jsonData).Contains("bubbles_count_per_row")? (double)jsonData["bubbles_count_per_row"] : default(double);    
        assistantBombBubblePoint = ((IDictionary)jsonData).Contains("assistant_bomb_bubble_point")? (double)jsonData["assistant_bomb_bubble_point"] : default(double);        
        sideCollisionScore = ((IDictionary)jsonData).Contains("side_collision_score")? (double)jsonData["side_collision_score"] : default(double);    
        shootSpeed = ((IDictionary)jsonData).Contains("shoot_speed")? (double)jsonData["shoot_speed"] : default(double);
    }
}
