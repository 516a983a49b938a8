/*
 * Carries a local account request that LocalUserCreator deserializes from its Additional JSON.
 */
namespace LanteTia.Models
{
    class LocalUserModel
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Rights { get; set; }
        public string UserFIO { get; set; }
        public string UserDescription { get; set; }
    }
}
