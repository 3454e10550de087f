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

    // Names of the image, label, label background and label shape panel properties their setters notify.
    public static class AttrFlag
    {
        public const string AttrBitmap = nameof(ImageFormatAttr.AttrBitmap);
        public const string AttrBmpPath = nameof(ImageFormatAttr.AttrBmpPath);
        public const string AttrDitherWidth = nameof(ImageFormatAttr.AttrDitherWidth);
        public const string AttrFilter = nameof(ImageFormatAttr.AttrFilter);
        public const string AttrKeepProporation = nameof(ImageFormatAttr.AttrKeepProporation);
        public const string AttrKeepSize = nameof(ImageFormatAttr.AttrKeepSize);
        public const string AttrThreshHold = nameof(ImageFormatAttr.AttrThreshHold);
        public const string AttrUseDither = nameof(ImageFormatAttr.AttrUseDither);
        public const string FilterStrs = nameof(ImageFormatAttr.FilterStrs);
        public const string ListFilters = nameof(ImageFormatAttr.ListFilters);
        public const string AttrLabelName = nameof(AttrLabel.AttrLabelName);
        public const string AttrBkgBitmap = nameof(AttrLabelBackImg.AttrBkgBitmap);
        public const string AttrMaskBitmap = nameof(AttrLabelBackImg.AttrMaskBitmap);
        public const string MMaskOn = nameof(AttrLabelBackImg.MMaskOn);
        public const string IsFlag = nameof(AttrLabelShape.IsFlag);
        public const string IsRing = nameof(AttrLabelShape.IsRing);
        public const string LabelAttrDepth = nameof(AttrLabelShape.LabelAttrDepth);
        public const string LabelAttrTailLen = nameof(AttrLabelShape.LabelAttrTailLen);
        public const string LabelAttrTailPos = nameof(AttrLabelShape.LabelAttrTailPos);
        public const string LabelStyle = nameof(AttrLabelShape.LabelStyle);
    }

    public partial class AttrContentValue
    {
        // Names of this panel's properties its setters notify.
        static class fm
        {
            public const string AttrContentCloudParam = nameof(AttrContentValue.AttrContentCloudParam);
            public const string AttrContentCloudRequest = nameof(AttrContentValue.AttrContentCloudRequest);
            public const string AttrContentCloudRespond = nameof(AttrContentValue.AttrContentCloudRespond);
            public const string AttrContentDateFormat = nameof(AttrContentValue.AttrContentDateFormat);
            public const string AttrContentDateOffset = nameof(AttrContentValue.AttrContentDateOffset);
            public const string AttrContentDateTimeAttr = nameof(AttrContentValue.AttrContentDateTimeAttr);
            public const string AttrContentDeviceInfo = nameof(AttrContentValue.AttrContentDeviceInfo);
            public const string AttrContentInputMethod = nameof(AttrContentValue.AttrContentInputMethod);
            public const string AttrContentInputParam = nameof(AttrContentValue.AttrContentInputParam);
            public const string AttrContentInputPrompt = nameof(AttrContentValue.AttrContentInputPrompt);
            public const string AttrContentInputTitle = nameof(AttrContentValue.AttrContentInputTitle);
            public const string AttrContentUserInfo = nameof(AttrContentValue.AttrContentUserInfo);
            public const string AttrDataFields = nameof(AttrContentValue.AttrDataFields);
            public const string AttrDataFormat = nameof(AttrContentValue.AttrDataFormat);
            public const string ElementContent = nameof(AttrContentValue.ElementContent);
            public const string ElementData = nameof(AttrContentValue.ElementData);
            public const string ElementDataTypeIndex = nameof(AttrContentValue.ElementDataTypeIndex);
            public const string MCodeTypeList = nameof(AttrContentValue.MCodeTypeList);
            public const string MListDataType = nameof(AttrContentValue.MListDataType);
            public const string MListDateFormat = nameof(AttrContentValue.MListDateFormat);
            public const string MListInputMethod = nameof(AttrContentValue.MListInputMethod);
            public const string MListSystemInfo = nameof(AttrContentValue.MListSystemInfo);
            public const string MListUserInfo = nameof(AttrContentValue.MListUserInfo);
        }
    }
}
