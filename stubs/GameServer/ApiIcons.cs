// Stand-in for the game API's icon host (index.php/gicon): the binary reply of a user's icon.
using System;
using System.Collections.Generic;
using System.Text;

namespace GameServer
{
    public static class ApiIcons
    {
        /// <summary>
        /// Little-endian: int32 status; when 200, a byte icon status, an int16 version and an int32
        /// length followed by the UTF-8 base64 text of the image. A user with no icon gets status 404
        /// alone, which the client takes as "use the default icon".
        /// </summary>
        public static byte[] GetIcon(ApiRequest request)
        {
            ApiUser target = ApiState.User(request.Int("targetid"));
            var reply = new List<byte>();
            if (target == null || target.icon == null)
            {
                reply.AddRange(BitConverter.GetBytes(404));
                return reply.ToArray();
            }
            byte[] text = Encoding.UTF8.GetBytes(Convert.ToBase64String(target.icon));
            reply.AddRange(BitConverter.GetBytes(Api.OK));
            reply.Add(target.iconStatus);
            reply.AddRange(BitConverter.GetBytes(target.iconVersion));
            reply.AddRange(BitConverter.GetBytes(text.Length));
            reply.AddRange(text);
            return reply.ToArray();
        }
    }
}
