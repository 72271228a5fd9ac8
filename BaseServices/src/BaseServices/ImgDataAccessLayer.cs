/*
 * Stores and reads images and files in the __Image__ table with Dapper, using a new connection per
 * call to the __Data__ catalog on the SysConnection server. Every lookup and update matches both
 * Id and ImageGuid, so a caller needs the pair that InsertImage assigned; the Id alone finds no
 * row. InsertImage and UpdateImageContent report errors as a null result with the text in
 * exceptionStr. The two getters let exceptions propagate.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Dapper;
using Microsoft.Extensions.Configuration;
using MinoTo;

namespace BaseServices
{
    /// <summary>
    /// Images and files in the __Image__ table of the __Data__ database (on the SysConnection server).
    /// </summary>
    public class ImgDataAccessLayer : IImgDataAccessLayer
    {
        private readonly IConfiguration _configService;

        public ImgDataAccessLayer(IConfiguration configuration)
        {
            _configService = configuration;
        }

        private SqlConnection DataConnection
        {
            get
            {
                // Only the catalog changes, so server and credentials come from SysConnection. The
                // connection is returned closed, and Dapper opens and closes it around each query.
                SqlConnectionStringBuilder csb = new SqlConnectionStringBuilder(_configService.GetConnectionString("SysConnection"));
                csb.InitialCatalog = "__Data__";
                return new SqlConnection(csb.ToString());
            }
        }

        /// <summary>Stores the image; sets Id and ImageGuid on the object passed in and returns it (null on failure).</summary>
        public TadbirImage InsertImage(TadbirImage image, out string exceptionStr)
        {
            exceptionStr = "";
            try
            {
                using SqlConnection connection = DataConnection;
                // Set on the object before the insert, so it is bound as @ImageGuid together with
                // the other properties.
                image.ImageGuid = Guid.NewGuid();
                // OUTPUT INSERTED.Id returns the new row's Id in the same statement. Dapper binds
                // each @name to the image property of that name.
                image.Id = connection.QuerySingle<int>("INSERT INTO __Image__ (ImageGuid, ImageData, Thumbnail, FileName, Ext, WsId, SysId, FormId, SubFormId, ObjectId, ObjectFPId, UserId, UserName, IDate, ITime, Title, IDesc) " +
                    "OUTPUT INSERTED.Id VALUES (@ImageGuid, @ImageData, @Thumbnail, @FileName, @Ext, @WsId, @SysId, @FormId, @SubFormId, @ObjectId, @ObjectFPId, @UserId, @UserName, @IDate, @ITime, @Title, @IDesc)", image);
                return image;
            }
            catch (Exception ex)
            {
                exceptionStr = ex.ToString();
                return null;
            }
        }

        /// <summary>Replaces the stored content; null when no such image or on failure.</summary>
        public TadbirImage UpdateImageContent(TadbirImage image, out string exceptionStr)
        {
            exceptionStr = "";
            try
            {
                using SqlConnection connection = DataConnection;
                // Execute returns the number of affected rows. Any count other than 1, e.g. 0 for
                // a wrong Id and ImageGuid pair, gives null.
                return connection.Execute("UPDATE __Image__ SET ImageData = @ImageData WHERE Id = @Id AND ImageGuid = @ImageGuid", image) == 1 ? image : null;
            }
            catch (Exception ex)
            {
                exceptionStr = ex.ToString();
                return null;
            }
        }

        /// <summary>The image, or null when absent.</summary>
        public TadbirImage GetImage(int imageId, Guid imageGuidId)
        {
            using SqlConnection connection = DataConnection;
            return connection.QueryFirstOrDefault<TadbirImage>("SELECT * FROM __Image__ WHERE Id = @imageId AND ImageGuid = @imageGuidId", new { imageId, imageGuidId });
        }

        public byte[] GetImageThumbnail(int imageId, Guid imageGuidId)
        {
            using SqlConnection connection = DataConnection;
            // Returns null when no row matches the pair.
            return connection.QueryFirstOrDefault<byte[]>("SELECT Thumbnail FROM __Image__ WHERE Id = @imageId AND ImageGuid = @imageGuidId", new { imageId, imageGuidId });
        }
    }
}
