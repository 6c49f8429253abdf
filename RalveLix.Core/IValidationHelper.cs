namespace RalveLix
{
    /// <summary>
    /// Checks a value for a setting named by UserSettingAttribute.Validater.
    /// </summary>
    public interface IValidationHelper
    {
        /// <summary>
        /// Returns an empty string when the value is valid, otherwise the message shown to the user.
        /// </summary>
        string Validate(object value, SettingNode node);
    }
}
