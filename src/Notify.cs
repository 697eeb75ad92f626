/*
 * Holds one notification: id, type, title, body, optional link, button captions, and the callbacks
 * a NotifyWindow invokes for OK, cancel and close.
 */
using System;
using IXSALIA.model;
using IXSALIA.util;

namespace IXSALIA {
    public class Notify {
        private string id;
        private NotifyType type = NotifyType.headline;
        private string title = "系统提示";
        private string body;
        private string link;

        public Notify() {

        }

        /// <summary>
        /// A missing id is generated on first read as six random characters and stored, so later
        /// reads return the same value.
        /// </summary>
        public string ID {
            set {
                id = value;
            }

            get {
                if (string.IsNullOrEmpty(id)) {
                    id = StringUtils.random(6);
                }
                return id;
            }
        }

        public NotifyType Type {
            set {
                type = value;
            }

            get {
                return type;
            }
        }

        public string Title {
            set {
                title = value;
            }

            get {
                return title;
            }
        }

        /// <summary>
        /// Never returns null; an unset body reads as an empty string.
        /// </summary>
        public string Body {
            set {
                this.body = value;
            }

            get {
                if (body != null) {
                    return body;
                } else {
                    return "";
                }
            }
        }

        public string Link {
            set {
                this.link = value;
            }

            get {
                if (!string.IsNullOrEmpty(link) && !link.StartsWith("http://") && !link.StartsWith("https://")) {
                    link = "http://" + link;
                }
                return link;
            }
        }

        public string OkText { set; get; }
        public string CancelText { set; get; }
        public NotifyOkCallBack OkCallback { set; get; }
        public NotifyCancelCallBack CancelCallback { set; get; }
        public NotifyCancelCallBack CloseCallback { get; set; }
        
    }
}
