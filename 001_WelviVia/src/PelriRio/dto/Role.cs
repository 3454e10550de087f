namespace PelriRio.dto
{
    /// <summary>
    /// User roles as the server sends them (BeanUser.GetRole); above 90 may manage cloud models.
    /// </summary>
    public static class Role
    {
        public const int admin = 99;
    }
}
