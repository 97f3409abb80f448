/*
 * Shows one health product as a buyable bar: Refresh fills the amount, description and gem-cost
 * labels from ProductMeta.healthProducts, and the buy button spends gems and then adds life. While
 * the bar is enabled, it re-runs Refresh whenever the local user's life-changed event fires.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuyHealthBar: MonoBehaviour {
    public int healthProductMetaId;
    public Text addHealthCountText;
    public Text descriptionText;
    public Text gemCostText;

    public BuyHealthView parentView;
    int gemCost;
    int addHealth;
    void OnEnable() {
        Refresh();
        LocalUser.kOnLocalUserLifeChanged += OnLifeChange;
    }

    void OnDisable() {
        LocalUser.kOnLocalUserLifeChanged -= OnLifeChange;
    }

    void Refresh() {

        var meta = ProductMeta.healthProducts[healthProductMetaId];
        // A zero addHealth means a refill to the cap, so the amount is the missing life; for
        // example, a max of 5 and a life of 2 give 3.
        if (meta.addHealth == 0) {
            // update label
            addHealth = (int)LobbyMeta.maxLife - LocalUser.Instance.life;
            addHealthCountText.text = "Max";
        }
        else {
            addHealth = (int)(meta.addHealth);
            addHealthCountText.text = "+" + meta.addHealth;
        }
        descriptionText.text = TextManager.GetLocalizedText("ui_buy_health_" + healthProductMetaId + "_description", "Default");
        
        if (meta.gemCost == 0) {
            // A zero gemCost prices the refill by missing life; for example, 3 missing with factor
            // 2 and constant 5 costs 3 * 2 + 5 = 11.
            gemCost = ((int)LobbyMeta.maxLife - LocalUser.Instance.life) * (int)ProductMeta.maxHealthFactor + (int)ProductMeta.maxHealthConstant;
        }
        else {
            gemCost = (int)(meta.gemCost);
        }
        gemCostText.text = gemCost.ToString();
    }

    public void OnBuyButtonClicked() {
        // Gems are charged first, and a false result stops the purchase before the parent view or
        // life is touched.
        if (!LocalUser.Instance.ChangeGem(-gemCost, false)) {
            return; // if cannot consume gem
        }
        parentView.OnBuyHealth(this, addHealth);
        LocalUser.Instance.ChangeLife(addHealth);
    }

    void OnLifeChange() {
        Refresh();
    }

}
