/*
 * Provides newspaper page components. The base page focuses its first child Button and offers an
 * empty UpdateUI hook. The car-info page never takes focus. On Awake it fills six labels from
 * inspector fields, using localized templates whose bracketed placeholders are replaced with those
 * values.
 */
using UnityEngine;
using UnityEngine.UI;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
    public class NewspaperPage : MonoBehaviour
    {
        public CanvasGroup canvasGroup;

        /// <summary>
        /// Returns true only when a child button was found and focused.
        /// </summary>
        public virtual bool FindFocus()
        {
            Button[] buttons = transform.GetComponentsInChildren<Button>();
            if (buttons.Length != 0)
            {
                FocusManager.Instance.SetFocus(buttons[0].gameObject);
                return true;
            }

            return false;
        }

        public virtual void UpdateUI()
        { }
    }

    public class NewspaperPageCarInfo : NewspaperPage
    {
        public Text engineInfoLabel;
        public Text boostInfoLabel;
        public Text gearboxInfoLabel;
        public Text diffInfoLabel;
        public Text frontTireInfoLabel;
        public Text rearTireInfoLabel;

        [Header("Engine")]
        public string engineName;
        public Brand engineBrand;
        public int power;
        public int displacement;
        public string distribution;
        public int torque;
        public int optimalflow;

        [Header("Boost")]
        public int numberOfTurbos;
        public Brand turboBrand;
        public int turboCfm;
        public string superchargerName;
        public Brand superchargerBrand;
        public int superchargerCfm;

        [Header("Gearbox")]
        public string gearboxName;
        public Brand gearboxBrand;
        public float gearboxMass;
        public int speeds;
        public string ratios;
        public float shiftingtime;

        [Header("Diff")]
        public string diffName;
        public Brand diffBrand;
        public float diffMass;
        public float ratio;
        public float stiffness;
        public string drivetype;
        public bool locked;

        [Header("Front tire")]
        public Tire.TireType frontType = Tire.TireType.offroad;
        public string frontSize;

        [Header("Rear tire")]
        public Tire.TireType rearType = Tire.TireType.offroad;
        public string rearSize;

        /// <summary>
        /// This info page has nothing to focus, so it reports false.
        /// </summary>
        public override bool FindFocus()
        {
            return false;
        }

        void Awake()
        {
            UpdateUI();
        }

        public override void UpdateUI()
        {
            // The first line gives the turbo count, name, brand and cfm; the second line gives the
            // supercharger's brand, name and cfm.
            boostInfoLabel.text = System.String.Format("{0}x {1}, {2}, {3}\n{4}, {5}, {6}",
                numberOfTurbos, I18nExtension.i18n("vcomp.name.Turbo"), I18nExtension.i18n("vcomp.brand." + turboBrand), I18nExtension.i18n("common.carinfo.cfm", turboCfm),
                I18nExtension.i18n("vcomp.brand." + superchargerBrand), I18nExtension.i18n("vcomp.name." + superchargerName), I18nExtension.i18n("common.carinfo.cfm", superchargerCfm));

            string engineInfo = I18nExtension.i18n("common.carinfo.engineinfo");
            engineInfo = engineInfo.Replace("[displacement]", string.Format("{0}", displacement));
            engineInfo = engineInfo.Replace("[type]", distribution);
            engineInfo = engineInfo.Replace("[power]", string.Format("{0}", power));
            engineInfo = engineInfo.Replace("[torque]", string.Format("{0}", torque));
            engineInfo = engineInfo.Replace("[optimalflow]", string.Format("{0}", optimalflow));

            engineInfoLabel.text = System.String.Format("{0}, {1}\n{2}", I18nExtension.i18n("vcomp.name." + engineName), I18nExtension.i18n("vcomp.brand." + engineBrand), engineInfo);

            string gearboxInfo = I18nExtension.i18n("vcomp.info.GearBox");
            gearboxInfo = gearboxInfo.Replace("[mass]", string.Format("{0:F1}", gearboxMass));
            // [speeds] becomes "N ([ratios])", and the ratios are filled only after ", " turns
            // into a newline, so commas inside ratios survive; e.g. speeds 5 with ratios "3.5,
            // 2.1" gives "5 (3.5, 2.1)".
            gearboxInfo = gearboxInfo.Replace("[speeds]", string.Format("{0} ([ratios])", speeds));
            gearboxInfo = gearboxInfo.Replace("[shiftingtime]", string.Format("{0:F1}", shiftingtime));
            gearboxInfo = gearboxInfo.Replace(", ", "\n");
            gearboxInfo = gearboxInfo.Replace("[ratios]", ratios);

            gearboxInfoLabel.text =  System.String.Format("{0}, {1}\n{2}", I18nExtension.i18n("vcomp.name." + gearboxName), I18nExtension.i18n("vcomp.brand." + gearboxBrand), gearboxInfo);

            string diffInfo = I18nExtension.i18n("vcomp.info.DifferentialBox");
            diffInfo = diffInfo.Replace("[mass]", string.Format("{0:F1}", diffMass));
            diffInfo = diffInfo.Replace("[ratio]", string.Format("{0:F2}", ratio));
            // Example: a stiffness of 0.75 is shown as "75%".
            diffInfo = diffInfo.Replace("[stiffness]", string.Format("{0:F0}%", stiffness * 100f));
            diffInfo = diffInfo.Replace("[drive]", I18nExtension.i18n("vcomp.drivetype." + drivetype));
            diffInfo = diffInfo.Replace("[locked]", locked ? I18nExtension.i18n("vcomp.locked.yes") : I18nExtension.i18n("vcomp.locked.no"));
            // Runs after the drive and locked texts are inserted, so commas inside those texts
            // also become line breaks.
            diffInfo = diffInfo.Replace(", ", "\n");

            diffInfoLabel.text = System.String.Format("{0}, {1}\n{2}", I18nExtension.i18n("vcomp.name." + diffName), I18nExtension.i18n("vcomp.brand." + diffBrand), diffInfo);

            string tireInfo = string.Format("{0}\n{1}", I18nExtension.i18n("vcomp.tiretype." + frontType), frontSize);
            // Upper-cases only the first character; e.g. "offroad" followed by the size becomes
            // "Offroad" followed by the size.
            tireInfo = tireInfo.ToUpper().Substring(0, 1) + tireInfo.Substring(1);
            frontTireInfoLabel.text = tireInfo;

            tireInfo = string.Format("{0}\n{1}", I18nExtension.i18n("vcomp.tiretype." + rearType), rearSize);
            tireInfo = tireInfo.ToUpper().Substring(0, 1) + tireInfo.Substring(1);
            rearTireInfoLabel.text = tireInfo;
        }
    }
}
