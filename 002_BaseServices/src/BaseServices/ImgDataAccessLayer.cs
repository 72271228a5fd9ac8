using System;
using MinoTo;

namespace BaseServices
{
    public class ImgDataAccessLayer : IImgDataAccessLayer
    {
        public TadbirImage InsertImage(TadbirImage image, out string exceptionStr) => throw new NotImplementedException();

        public TadbirImage UpdateImageContent(TadbirImage image, out string exceptionStr) => throw new NotImplementedException();

        public TadbirImage GetImage(int imageId, Guid imageGuidId) => throw new NotImplementedException();

        public byte[] GetImageThumbnail(int imageId, Guid imageGuidId) => throw new NotImplementedException();
    }
}
