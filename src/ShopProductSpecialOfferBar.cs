/*
 * Extends the gem row with a time-limited offer. Besides the base display, it shows the gem count,
 * one bonus item picked by bonusItemIndex, and a countdown. While enabled it is registered with
 * UpdateManager, and ScheduledUpdate redraws the countdown only when the offer timer's time
 * changes. A successful purchase credits the base gems, then the bonus item, then calls the
 * offer's OnBought.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

    public class ShopProductSpecialOfferBar : ShopProducBar, IUpdateSchedulable
    {
        /// <summary>
        /// Holds the last timer value drawn, so frames where the time has not moved skip the text
        /// update.
        /// </summary>
        private double _preOfferTime;

        public int bonusItemIndex;

        public Text productCountText;
        public Text bonusItemCountText;
        public Image bonusItemIcon;
        public Text timerText;

        public void ScheduledUpdate()
        {
            if (LocalUser.Instance.shopOfferInfo.offerTimer != null
                && LocalUser.Instance.shopOfferInfo.offerTimer.running
                && _preOfferTime != LocalUser.Instance.shopOfferInfo.offerTimer.time)
            {
                _preOfferTime = LocalUser.Instance.shopOfferInfo.offerTimer.time;
                RefreshOfferTimer();
            }
        }

        /// <summary>
        /// The time is cast to int before dividing, which drops fractions. For example, 3725.9
        /// becomes 3725, which gives 1 hour, 2 minutes and 5 seconds, shown as 01:02:05.
        /// </summary>
        private void RefreshOfferTimer()
        {
            if (LocalUser.Instance.shopOfferInfo != null && LocalUser.Instance.shopOfferInfo.offerTimer.running)
            {
                double time = LocalUser.Instance.shopOfferInfo.offerTimer.time;
                int hours = (int) time/3600;
                int mins = (int) time%3600/60;
                int secs = (int) time%60;
                timerText.text = string.Format("{0:D2}:{1:D2}:{2:D2}", hours, mins, secs);
            }
        }

        /// <summary>
        /// The base call credits the gems first. bonusItemIndex must be a valid index into this
        /// product's bonus list.
        /// </summary>
        protected override void DoBuy()
        {
            base.DoBuy();
            ProductMeta.GemProduct productMeta = ProductMeta.gemProducts[gemProductId];
            ProductMeta.GemProduct.OfferInfo.BonusItem bonusItem = productMeta.offerInfo.bonusItems[bonusItemIndex];

            LocalUser.Instance.ChangeItemCount(bonusItem.itemId, (int) bonusItem.count);

            LocalUser.Instance.shopOfferInfo.OnBought();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            UpdateManager.ScheduleUpdate(this);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            UpdateManager.UnscheduleUpdate(this);
        }

        /// <summary>
        /// A gem id gets a fixed sprite at full scale, and a magic item gets a sprite named by its
        /// type number at 0.58 scale. Any other id leaves the image unchanged.
        /// </summary>
        private void RefreshBonusItemIcon(Image iconImage, string itemId)
        {
            if (LocalUser.IsGemItemId(itemId))
            {
                iconImage.sprite = ResourceCarrier.GetSpriteByName("shop_dia03");
                iconImage.transform.localScale = Vector3.one;
                iconImage.rectTransform.anchoredPosition = new Vector2(-5.7f, 0);
            }
            else if (SubMagicItem.IsMagicItemId(itemId))
            {
                SubMagicItem.Type type = SubMagicItem.GetItemTypeByMetaId(itemId);
                iconImage.sprite = ResourceCarrier.GetSpriteByName("Props0" + (int) type);
                iconImage.transform.localScale = Vector3.one*0.58f;
                iconImage.rectTransform.anchoredPosition = new Vector2(-4.8f, -12.4f);
            }
        }

        /// <summary>
        /// The early return also guards the offer lookups below, which the base check alone would
        /// not stop.
        /// </summary>
        public override void Refresh()
        {
            if (gemProductId == 0)
            {
                return;
            }
            base.Refresh();

            ProductMeta.GemProduct productMeta = ProductMeta.gemProducts[gemProductId];

            productCountText.text = ((int)(productMeta.gemCount)).ToString();
            RefreshBonusItemIcon(bonusItemIcon, productMeta.offerInfo.bonusItems[bonusItemIndex].itemId);
            bonusItemIcon.SetNativeSize();
            bonusItemCountText.text = ((int)productMeta.offerInfo.bonusItems[bonusItemIndex].count).ToString();
        }
    }
