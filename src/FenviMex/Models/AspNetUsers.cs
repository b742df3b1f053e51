/*
 * Holds the Id and UserName that LorriNixEntities reads for each user.
 */
namespace FenviMex.Models
{
    public class AspNetUsers
    {
        public string Id { get; set; }
        public string UserName { get; set; }
    }
}
