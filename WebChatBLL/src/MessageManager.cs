/*
 * Forwards message lookups to MessageService unchanged, without checking the state value passed
 * in.
 */
using System.Collections.Generic;
using WebChat.DAL;
using WebChat.Models;

namespace WebChat.BLL
{
    public static class MessageManager
    {

        public static IList<Message> GetAllMessageByState(int state)
        {
            return MessageService.GetAllMessageByState(state);
        }
    }
}
