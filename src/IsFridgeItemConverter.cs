/*
 * Tells whether a bound fridge item matches the type given at construction, based on the item's
 * server type string. Null gives false.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace MimeTro.Core
{
    public class IsFridgeItemConverter : IValueConverter
    {
        public enum FridgeItemType
        {
            Image,
            Note,
            Magnet
        }

        FridgeItemType itemType;

        public IsFridgeItemConverter(FridgeItemType itemType)
        {
            this.itemType = itemType;
        }

        public object Convert(
            object value, 
            Type targetType, 
            object parameter, 
            CultureInfo culture)
        {
            if (value == null)
            {
                return false;
            }

            var fridgeItem = value as FridgeItem;
            var itemTypeDescriptionFromServer = fridgeItem.type;

            // Server types "magnet" and "image" both count as Image, so they give true only for an
            // Image converter.
            if (itemTypeDescriptionFromServer == "magnet" 
                || itemTypeDescriptionFromServer == "image")
            {
                return itemType == FridgeItemType.Image;
            }

            // Other types match the enum name case-insensitively under the current culture; for
            // example, "note" or "Note" matches Note.
            return itemTypeDescriptionFromServer.Equals(itemType.ToString(), StringComparison.CurrentCultureIgnoreCase);
        }

        public object ConvertBack(
            object value, 
            Type targetType, 
            object parameter, 
            CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
