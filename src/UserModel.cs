/*
 * Describes a family member for display and builds the avatar image on demand. It uses a remote
 * image when AvatarUri is set and differs from the type's default avatar, and otherwise a local
 * file named by that default. The image is created once and cached until the setter replaces it.
 * UserModelComparer treats two models as equal when their UserID matches, hashing on the id to
 * agree.
 */
using System;
using Xamarin.Forms;
using System.Collections.Generic;

namespace MimeTro.Core
{
    public class UserModel
    {
        int userId;

        public int UserID
        {
            get { return userId; }
            set
            {
                userId = value;
            }
        }

        public UserType UserType { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Status { get; set; }

        public Color BorderColour { get; set; }

        public Color BackgroundColour { get; set; }

        public string AvatarUri { get; set; }

        public bool IsParent => UserType == UserType.Parent;

        public bool IsChild => UserType == UserType.Children;

        public bool IsPet => UserType == UserType.Pet;

        public string DefaultAvatar
        {
            get { return ModelExtensions.DefaultAvatar(UserType); }
        }

        ImageSource _avatarImage;

        public ImageSource AvatarImage
        {
            // Built on the first read and cached. Assigning null makes the next read rebuild it
            // from AvatarUri.
            get { return _avatarImage ?? (_avatarImage = GetImageSource()); }
            set { _avatarImage = value; }
        }

        ImageSource GetImageSource()
        {
            // A whitespace URI, or one equal to DefaultAvatar, falls through to the local file.
            if (!string.IsNullOrWhiteSpace(AvatarUri) && AvatarUri != DefaultAvatar)
            {
                return GetUriImageSource();
            }

            return GetFileImageSource();
        }

        ImageSource GetFileImageSource()
        {
            return new FileImageSource()
            {
                File = DefaultAvatar
            };
        }

        ImageSource GetUriImageSource()
        {
            return new UriImageSource()
            {
                Uri = new Uri(AvatarUri)
            };
        }
    }

    public class UserModelComparer : EqualityComparer<UserModel>
    {
        public override bool Equals(UserModel x, UserModel y)
        {
            if (ReferenceEquals(x, y)) return true;
            // After the reference check, one null and one non-null model are unequal, and two
            // nulls were already equal.
            if (x == null || y == null) return false;

            return x.UserID == y.UserID;
        }

        public override int GetHashCode(UserModel obj)
        {
            // Null hashes to 0. Any other model hashes by UserID, so equal ids give equal hashes.
            if (obj == null) return 0;

            return obj.UserID.GetHashCode();
        }
    }
}
