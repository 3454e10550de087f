namespace WelviVia.dialog.MngIcons
{
    // Names of the BeanIcon properties its setters notify.
    public static class BeanIconField
    {
        public static class fm
        {
            public const string CategoryId = nameof(BeanIcon.CategoryId);
            public const string CreateTime = nameof(BeanIcon.CreateTime);
            public const string Description = nameof(BeanIcon.Description);
            public const string Flag = nameof(BeanIcon.Flag);
            public const string Icon = nameof(BeanIcon.Icon);
            public const string Manager = nameof(BeanIcon.Manager);
            public const string Name = nameof(BeanIcon.Name);
            public const string OssUrl = nameof(BeanIcon.OssUrl);
            public const string Owner = nameof(BeanIcon.Owner);
            public const string Params = nameof(BeanIcon.Params);
            public const string Score = nameof(BeanIcon.Score);
            public const string SrcPath = nameof(BeanIcon.SrcPath);
            public const string UpdateTime = nameof(BeanIcon.UpdateTime);
            public const string Url = nameof(BeanIcon.Url);
            public const string VisitAccount = nameof(BeanIcon.VisitAccount);
        }
    }
}
