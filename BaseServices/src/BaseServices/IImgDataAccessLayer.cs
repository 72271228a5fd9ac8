/*
 * Declares inserting and updating images, and reading an image or its thumbnail bytes by an
 * integer id paired with a Guid.
 */
using System;
using MinoTo;

namespace BaseServices
{
    public interface IImgDataAccessLayer
    {
        TadbirImage InsertImage(TadbirImage image, out string exceptionStr);

        TadbirImage UpdateImageContent(TadbirImage image, out string exceptionStr);

        TadbirImage GetImage(int imageId, Guid imageGuidId);

        byte[] GetImageThumbnail(int imageId, Guid imageGuidId);
    }
}
