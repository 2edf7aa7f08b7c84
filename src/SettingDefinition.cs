/*
 * Plain data holder for one setting: category and label text, a setting type, names of fields and
 * methods, a slider range, dropdown options and mixer details, with no behaviour of its own.
 */
using System.Collections.Generic;

namespace TromboneChampAccessibility
{
    public class SettingDefinition
    {
        public string Category;
        public string CategoryKey;
        public string Label;
        public string LabelLocalizationKey;
        public string Description;

        public SettingType Type;

        public string ControlFieldName;
        public string SaveFieldName;
        public bool Inverted;

        public float SliderMin, SliderMax;

        /// <summary>
        /// No initializer, so this stays null until assigned.
        /// </summary>
        public List<string> DropdownOptions;
        public string MixerParam;
        public MixerFormula MixerFormula;

        public bool IsBuffer;
        public string ActionMethodName;

        /// <summary>
        /// An int field, so it starts at 0.
        /// </summary>
        public int CurrentIndex;

        public bool IsGameObjectToggle;

        public string RadioAltField;

        public string NativeMethodName;
        public string NativeSaveMethodName;
    }
}
