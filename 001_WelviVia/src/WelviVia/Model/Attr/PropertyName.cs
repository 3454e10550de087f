namespace WelviVia.Model.Attr
{
    // Names of the TextFormatAttr properties its setters notify.
    public static class PropertyName
    {
        public const string AttrAlignBottom = nameof(TextFormatAttr.AttrAlignBottom);
        public const string AttrAlignCenter = nameof(TextFormatAttr.AttrAlignCenter);
        public const string AttrAlignFull = nameof(TextFormatAttr.AttrAlignFull);
        public const string AttrAlignLeft = nameof(TextFormatAttr.AttrAlignLeft);
        public const string AttrAlignRight = nameof(TextFormatAttr.AttrAlignRight);
        public const string AttrAlignStretch = nameof(TextFormatAttr.AttrAlignStretch);
        public const string AttrAlignTop = nameof(TextFormatAttr.AttrAlignTop);
        public const string AttrAlignVCenter = nameof(TextFormatAttr.AttrAlignVCenter);
        public const string AttrAlignVFull = nameof(TextFormatAttr.AttrAlignVFull);
        public const string AttrAutoHeight = nameof(TextFormatAttr.AttrAutoHeight);
        public const string AttrAutoWidth = nameof(TextFormatAttr.AttrAutoWidth);
        public const string AttrCheckAdjust = nameof(TextFormatAttr.AttrCheckAdjust);
        public const string AttrCheckManual = nameof(TextFormatAttr.AttrCheckManual);
        public const string AttrLineSpace = nameof(TextFormatAttr.AttrLineSpace);
        public const string AttrLineSpaceMode = nameof(TextFormatAttr.AttrLineSpaceMode);
        public const string AttrMaxNumLine = nameof(TextFormatAttr.AttrMaxNumLine);
        public const string AttrMaxNumWord = nameof(TextFormatAttr.AttrMaxNumWord);
        public const string AttrSectionIndent = nameof(TextFormatAttr.AttrSectionIndent);
        public const string AttrSectionSpace = nameof(TextFormatAttr.AttrSectionSpace);
        public const string AttrTextModeMultiByChar = nameof(TextFormatAttr.AttrTextModeMultiByChar);
        public const string AttrTextModeMultiByWord = nameof(TextFormatAttr.AttrTextModeMultiByWord);
        public const string AttrTextModeSingle = nameof(TextFormatAttr.AttrTextModeSingle);
        public const string IsVertical = nameof(TextFormatAttr.IsVertical);
    }
}
