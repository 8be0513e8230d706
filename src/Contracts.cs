/*
 * Declares the contracts the core layer codes against: screen metrics, sign-in and account calls,
 * generic record access by integer id, and settings and tips loading. It also holds notification
 * template keys and a user type enum. Only signatures are given here, so how any of these work
 * depends on the implementing classes.
 */
namespace MimeTro.Core
{
    public interface IScreenService
    {
        double Width { get; }
        double Height { get; }
        double ContentHeight { get; }
        bool IsPlusSize { get; }

    }

    public interface ISecurityService
    {
        /// <summary>
        /// Unlike the other members, Login returns a plain Task and hands back its outcome, either
        /// an exception or a User, through the callback.
        /// </summary>
        System.Threading.Tasks.Task Login(string username, string password, System.Action<System.Exception, User> callback);
        System.Threading.Tasks.Task<bool> CheckToken();
        System.Threading.Tasks.Task<User> Register(string firstName, string lastName, string email, string password, string role);
        System.Threading.Tasks.Task<bool> ResetPassword(string email);
        System.Threading.Tasks.Task<bool> Logout();
        System.Threading.Tasks.Task<bool> RegisterDevice(string uid, string platform);
    }

    /// <summary>
    /// Get and Remove take an int id, while Update takes the whole model.
    /// </summary>
    public interface IService<T>
    {
        System.Threading.Tasks.Task<System.Collections.Generic.List<T>> All();
        System.Threading.Tasks.Task<T> Get(int id);
        System.Threading.Tasks.Task<T> Update(T model);
        System.Threading.Tasks.Task<bool> Remove(int id);
    }

    public interface ISettingsManager
    {
        SettingsInfo Settings { get; }
        System.Collections.Generic.List<ResourceCategory> Resources { get; }
        System.Collections.Generic.List<TipCategory> Hints { get; }
        /// <summary>
        /// These loading methods return a plain Task, so any data they get is read through the
        /// Settings, Resources and Hints properties rather than a return value.
        /// </summary>
        System.Threading.Tasks.Task Load();
        System.Threading.Tasks.Task FetchSettings();
        System.Threading.Tasks.Task FetchResources();
        System.Threading.Tasks.Task FetchHints();
        System.Collections.Generic.List<ResourceItemModel> ResourcesForUserType(UserType userType);
        /// <summary>
        /// Both lookups return ResourceItemModel lists, so hints come back in the same item shape
        /// as resources.
        /// </summary>
        System.Collections.Generic.List<ResourceItemModel> HintsForUserType(UserType userType);
    }

    public interface ISettingsService
    {
        SettingsInfo Settings { get; }
        System.Threading.Tasks.Task<bool> GetSettings();
        System.Threading.Tasks.Task<System.Collections.Generic.List<ResourceCategory>> GetResources();
        System.Threading.Tasks.Task<System.Collections.Generic.List<TipCategory>> GetHints();
    }

    /// <summary>
    /// Constant names don't always match their values, for example NewFavourite is
    /// "new_favorite_thing" and EventUpdated is "updated_event". Compare against the values, not
    /// the names.
    /// </summary>
    public static class NotificationTemplates
    {
        public const string ChildStatusUpdated = "child_status_updated";
        public const string NewEvent = "new_event";
        public const string NewFavourite = "new_favorite_thing";
        public const string NewFridgeItem = "new_fridge_item";
        public const string NewMemberInvitation = "new_member_by_invitation";
        public const string NewMemberEvent = "new_member_event";
        public const string NewMessage = "new_message";
        public const string NewTopic = "new_topic";
        public const string NewWish = "new_wish";
        public const string RemovedEvent = "removed_event";
        public const string EventUpdated = "updated_event";
    }

    /// <summary>
    /// The values are implicit, so Parent is 0, Children is 1 and Pet is 2. Reordering the members
    /// changes those numbers.
    /// </summary>
    public enum UserType : int
    {
        Parent,
        Children,
        Pet,
    }
}
