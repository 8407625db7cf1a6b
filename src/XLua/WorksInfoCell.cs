/*
 * Shows one furniture entry in a works list from a FurnitureMeta. Init stores the meta, requests
 * its small picture asynchronously, shows either a diamond or a gold price, shortens the name to
 * fit, and turns on at most one label. OnClickInfo later reads the stored meta to open the buy
 * popup, either with mode 3 and a prize level id or with mode 1 and 0. OnDisable cancels any
 * picture request still pending for this cell's photo object.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace XLua
{
    [ReflectionUse]
    [Hotfix]
    public class WorksInfoCell : MonoBehaviour
    {
        public RawImage rawPhoto;
        public Text txtName;
        public Text txtPrice;
        public GameObject goldGo;
        public GameObject diamondGo;
        public GameObject loadingGo;

        [SerializeField]
        GameObject newLabel = null;
        [SerializeField]
        GameObject hotLabel = null;
        [SerializeField]
        GameObject limitedLabel = null;
        [SerializeField]
        GameObject prizeLabel = null;
        [SerializeField]
        GameObject passLabel = null;
        [SerializeField]
        RawImage passImg = null;

        FurnitureMeta meta;

        public void Init(FurnitureMeta meta) {
            this.meta = meta;
            loadingGo.SetActive(true);
            rawPhoto.texture = null;

            // The loading indicator stays on until the callback delivers the texture. The request
            // is keyed by rawPhoto's GameObject, which OnDisable also uses to cancel it.
            RemoteTextureManager.Instance.AddFunitureSmallPicTask(meta.FurnitureFileName, rawPhoto.gameObject, (tex) => {
                loadingGo.SetActive(false);
                rawPhoto.texture = tex;
            });

            FormatNameTxt();
            // A positive PriceDiamond1 selects the diamond icon and price. Zero or a negative
            // value falls back to PriceDollar1 with the gold icon. N0 adds group separators, so
            // 12500 shows as 12,500 in cultures that use commas.
            goldGo.SetActive(meta.PriceDiamond1 <= 0);
            diamondGo.SetActive(meta.PriceDiamond1 > 0);
            txtPrice.text = (meta.PriceDiamond1 > 0 ? meta.PriceDiamond1 : meta.PriceDollar1).ToString("N0");

            InitLabel(meta);
        }

        /// <summary>
        /// Adds up each character's advance in the Text's font at its size. When the running width
        /// first reaches 215, the name is cut before that character and an ellipsis is appended.
        /// </summary>
        void FormatNameTxt() {
            string name = FurnitureNameMeta.GetName(meta.FurnitureNameId);
            txtName.text = name;
            var totalWidth = 0f;
            int index = 0;
            var font = txtName.font;
            // Characters must be in the font texture before GetCharacterInfo can return their
            // metrics.
            txtName.font.RequestCharactersInTexture(txtName.text, txtName.fontSize);
            for (int i = 0; i < txtName.text.Length; i++) {
                CharacterInfo info;
                font.GetCharacterInfo(txtName.text[i], out info, txtName.fontSize);
                totalWidth += info.advance;
                // Example: advances of 100, 100 and 30 reach 230 at i = 2, so the first two
                // characters are kept, followed by "...".
                if (totalWidth >= 215f) {
                    index = i;
                    break;
                }
            }
            // index stays 0 when the whole name fits. A name whose very first character already
            // reaches 215 is also left uncut.
            if (index > 0) {
                txtName.text = string.Format("{0}...", name.Substring(0, index));
            }
        }

        /// <summary>
        /// Walks the level prizes up to the configured level cap in ascending order and collects
        /// furniture ids only from levels above the player's current level. The first such level
        /// whose ids include this item supplies the LevelId for mode 3.
        /// </summary>
        public void OnClickInfo() {
            MusicTool.Instance.PlaySound();
            int lv = LevelPrizeMeta.GetLv(PlayerData.Instance.Exp);
            int lvMax = ConfigMeta.Get(1).LevelLimit;
            List<LevelPrizeMeta> lvMetaList = new List<LevelPrizeMeta>(LevelPrizeMeta.GetAll().Where(Current => Current.Levels <= lvMax).OrderBy(Current => Current.Levels));
            List<int> furnitureIdList = new List<int>();
            foreach (var itemLvMeta in lvMetaList) {
                if (itemLvMeta.Levels > lv) {
                    foreach (var furnitureId in itemLvMeta.FurnitureId) {
                        if (!furnitureIdList.Contains(furnitureId)) {
                            furnitureIdList.Add(furnitureId);
                        }
                    }
                }
                // The check runs after each level is added, so a match always comes from the
                // lowest level above the player's level that grants this item.
                if (furnitureIdList.Contains(meta.FurnitureId)) {
                    MainUI.Instance.ShowPopup<BuyItemPanelMgr>(true).Init(meta, 3, itemLvMeta.LevelId);
                    break;
                }
            }
            // No level above the player's level, within the cap, grants this item, so the popup
            // opens with mode 1 and level 0.
            if (!furnitureIdList.Contains(meta.FurnitureId)) {
                MainUI.Instance.ShowPopup<BuyItemPanelMgr>(true).Init(meta, 1, 0);
            }
        }

        /// <summary>
        /// Labels appear only when the second character of guideDate1 is '2'. Otherwise all five
        /// are hidden.
        /// </summary>
        void InitLabel(FurnitureMeta itemMeta) {

            if (PlayerData.Instance.guideDate1[1] == '2') {
                // LimitedIndex values from 200 to 299 mark pass items. The remainder modulo 200
                // selects the ActivityPassMeta whose picture is shown, so 203 uses entry 3.
                if (itemMeta.LimitedIndex / 100 == 2)
                {
                    limitedLabel.SetActive(false);
                    newLabel.SetActive(false);
                    hotLabel.SetActive(false);
                    prizeLabel.SetActive(false);
                    passLabel.SetActive(true);
                    passImg.texture = GlobalTools.LoadImg("PassPic/" + ActivityPassMeta.Get(itemMeta.LimitedIndex % 200).TierPointPicRank, ".png");
                    return;
                }
                passLabel.SetActive(false);
                
                // The remaining labels are exclusive in the order limited, new, hot, prize. Each
                // later label requires every earlier one to be inactive.
                limitedLabel.SetActive(itemMeta.LimitedIndex == 102 || itemMeta.LimitedIndex == Constants.CAN_NOT_OBTAIN);
                newLabel.SetActive(!limitedLabel.activeSelf && ShowLabelDate(itemMeta.ActivateDate));

                var hotList = new List<FurnitureHotIndexMeta>(FurnitureHotIndexMeta.GetAll());
                // When several hot entries list this furniture, FindLast takes the last one in
                // GetAll order to supply the date.
                FurnitureHotIndexMeta hotMeta = hotList.FindLast(x => x.FurnitureID.Contains(itemMeta.FurnitureId));
                hotLabel.SetActive(!limitedLabel.activeSelf && !newLabel.activeSelf && hotMeta != null && ShowLabelDate(hotMeta.HoteDateString));
                prizeLabel.SetActive(!limitedLabel.activeSelf && !(newLabel.activeSelf || hotLabel.activeSelf) && itemMeta.LimitedIndex == 101);

            }
            else {
                limitedLabel.SetActive(false);
                newLabel.SetActive(false);
                hotLabel.SetActive(false);
                prizeLabel.SetActive(false);
                passLabel.SetActive(false);
            }
        }

        /// <summary>
        /// Parses a hyphen-separated year-month-day string. A non-numeric part makes int.Parse
        /// throw, and fewer than three parts makes the indexing throw.
        /// </summary>
        bool ShowLabelDate(string dataString) {
            var numArr = dataString.Split('-').Select(int.Parse).ToArray();
            var newDate = new DateTime(numArr[0], numArr[1], numArr[2]);
            // True only while newDate <= SystemTime < newDate plus 604800 seconds (7 days). The
            // start day counts, and a future date does not.
            return DateTime.Compare(newDate.AddSeconds(604800d), NetWork.Instance.SystemTime) > 0 && !(DateTime.Compare(newDate, NetWork.Instance.SystemTime) > 0);
        }

        /// <summary>
        /// Cancels the picture request registered in Init for this photo object, but only if the
        /// manager instance still exists.
        /// </summary>
        private void OnDisable() {
            if (RemoteTextureManager.Instance != null) {
                RemoteTextureManager.Instance.CancelTask(rawPhoto.gameObject);
            }
        }
    }
}
