#!/usr/bin/env python3
"""Stand-in for the course web site that XmlUpdate talks to (the real one can't be reached here).

Usage: python3 learn_server.py PORT DATA   (PORT 0 picks a free port; the port is printed as the first line)

The client reaches it as its HTTP proxy (http_proxy=http://127.0.0.1:PORT), so each request line holds the
absolute URL that XmlUpdate asks for. It answers only those requests, in UTF-8, rendered from DATA (a JSON file
in the form of learn.json) in the markup that XmlUpdate's regular expressions read. Every page but the login
needs the session cookie that a login hands out. Homework handed in (a file posted to uploadFile.jsp, then the
form posted to hom_wk_handin.jsp) is kept in memory, for the user who handed it in, while the server runs.
The files that its pages link to (documents, attachments, evaluation files, files handed in) are served to a
GET or to the POST with no body that XmlUpdate.download sends; any other link gets 404. A file marked "drop" in
DATA is cut off: its connection is reset partway through, as by a network error."""
import json
import re
import secrets
import socket
import struct
import sys
import time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

SITE = "http://learn.tsinghua.edu.cn"
LOGGED_IN = '<script language="javascript">\n\twindow.location = "/MultiLanguage/lesson/teacher/loginteacher_action.jsp";\n</script>'


def file_link(url, name, site=""):
    return '<a href="%s%s">%s</a>' % (site, url, name)


def red(title, is_red):
    return '<font color="red">%s</font>' % title if is_red else title


class Site:
    def __init__(self, data):
        self.users = data["users"]
        self.courses = {c["id"]: c for c in data["courses"]}
        self.sessions = {}
        self.uploads = {}  # name given to an uploaded file -> (its own name, content)
        self.handins = {}  # (user, course id, assignment id) -> {"text", "link", "url", "name", "size"}
        self.files = {}  # URL (path and query) -> content
        self.dropped = set()  # URLs of the files whose connection is reset partway through
        for c in data["courses"]:
            for layer in c["layers"]:
                for d in layer["documents"]:
                    d["url"] = self.add_file("course_id=%s&file_id=%s" % (c["id"], d["id"]), d["content"])
            for a in c["assignments"]:
                if a.get("attachment"):
                    a["attachment"]["url"] = self.add_file("course_id=%s&hw_id=%s" % (c["id"], a["id"]), a["attachment"]["content"])
                if a.get("evaluation", {}).get("file"):
                    f = a["evaluation"]["file"]
                    f["url"] = self.add_file("course_id=%s&eval_id=%s" % (c["id"], a["id"]), f["content"], f.get("drop"))

    def add_file(self, query, content, drop=False):
        url = "/uploadFile/downloadFile_student.jsp?" + query
        self.files[url] = content if isinstance(content, bytes) else content.encode("utf-8")
        if drop:
            self.dropped.add(url)
        return url

    def course_list(self, user, q):
        return "".join('<tr><td><a href="/MultiLanguage/lesson/student/course_locate.jsp?course_id=%s" target="_blank">\n'
                       '\t\t%s(0)(%s)</a></td></tr>\n' % (c["id"], c["name"], c["term"]) for c in self.courses.values())

    def notices(self, user, q):
        c = self.courses[q["course_id"]]
        return "".join("<tr><td><a href='note_reply.jsp?bbs_type=课程公告&id=%s&course_id=%s'>%s</a></td>\n"
                       "<td width='20%%' align='center' height=25>%s</td>\n<td width='20%%' align='center' height=25>%s</td></tr>\n"
                       % (n["id"], c["id"], red(n["title"], n.get("red")), n["author"], n["time"]) for n in c["notices"])

    def notice(self, user, q):
        n = next(n for n in self.courses[q["course_id"]]["notices"] if n["id"] == q["id"])
        return ('<table><tr><td class="title">正文</td>\n<td width="87%%" class="tr_l2" colspan="3" >%s</td>\n</tr>\n<tr>\n'
                '<td class="info_b" colspan="4"><img src="/img/spacer.gif" /></td></tr></table>' % n["text"])

    def documents(self, user, q):
        layers = self.courses[q["course_id"]]["layers"]
        page = "".join("<td onclick=\"MM_showHideLayers('Layer%d','','show');NN_showImage(%d)\">%s</td>\n" % (i + 1, i + 1, l["name"])
                       for i, l in enumerate(layers))
        for i, l in enumerate(layers):
            page += '<div id="Layer%d"><table>\n' % (i + 1)
            for d in l["documents"]:
                page += ('<tr><td><input type="hidden" value="&getfilelink=%s&id=%s"><a target="_top" href="%s" >\n%s\n</a></td>\n'
                         '<td align="center">%s</td><td align="center">%dB</td><td align="center">%s</td></tr>\n'
                         % (d["file"], d["id"], d["url"], red(d["title"], d.get("red")), d["description"],
                            len(self.files[d["url"]]), d["time"]))
            page += "</table></div>\n"
        return page

    def assignment(self, q):
        return next(a for a in self.courses[q["course_id"]]["assignments"] if a["id"] == q["id"])

    def handed_in(self, user, course_id, assignment_id):
        return self.handins.get((user, course_id, assignment_id), {"text": "", "link": "", "url": None, "size": 0})

    def assignments(self, user, q):
        page = ""
        for a in self.courses[q["course_id"]]["assignments"]:
            h = self.handed_in(user, q["course_id"], a["id"])
            page += ('<tr><td><a href=hom_wk_detail.jsp?id=%s&course_id=%s&rec_id=%s>%s</a></td>\n'
                     '<td>%s</td><td>%s</td><td>%s</td><td>%dB</td></tr>\n'
                     % (a["id"], q["course_id"], a["id"], a["title"], a["start"], a["due"],
                        "已经提交" if (user, q["course_id"], a["id"]) in self.handins else "尚未提交", h["size"]))
        return page

    def assignment_detail(self, user, q):
        a = self.assignment(q)
        attach = a.get("attachment")
        h = self.handed_in(user, q["course_id"], a["id"])
        return ('<form><input type="hidden" name="post_id" id="post_id" value="%s">\n'
                '<input type="hidden" name="post_rec_id" id="post_rec_id" value="%s">\n'
                '<input type="hidden" name="course_id" value="%s">\n<input type="hidden" name="newfilename" value="%s_">\n'
                '<input type="hidden" name="post_homewk_link" value="%s">\n'
                '<table><tr><td class="title"> 作业说明</td>\n<td class="tr_2"><textarea cols=55 rows=7 wrap=VIRTUAL>%s</textarea></td></tr>\n'
                '<tr><td class="title"> 作业附件</td>\n<td class="tr_2">%s</td></tr>\n'
                '<tr><td class="title"> 上交作业内容</td>\n<td class="tr_2"><textarea cols=55 rows=7 wrap=VIRTUAL>%s</textarea></td></tr>\n'
                '<tr><td class="title">上交作业附件</td>\n<td class="tr_2">%s</td></tr></table></form>'
                % (a["id"], a["id"], q["course_id"], user, h["link"], a["spec"],
                   file_link(attach["url"], attach["file"]) if attach else "", h["text"],
                   file_link(h["url"], h["name"]) if h["url"] else ""))

    def assignment_evaluation(self, user, q):
        e = self.assignment(q).get("evaluation") or {}
        f = e.get("file")
        return ('<table><tr><td class="title">批阅老师</td>\n<td class="tr_12">%s</td>\n'
                '<td class="title">批阅日期</td>\n<td class="tr_12">%s</td></tr>\n'
                '<tr><td class="title">得分</td>\n<td class="tr_1">%s</td></tr>\n'
                '<tr><td class="title">评语</td>\n<td class="tr_12">%s</td></tr>\n'
                '<tr><td class="title">评语附件</td>\n<td class="tr_1">%s</td></tr></table>'
                % (e.get("teacher", ""), e.get("date", ""), e.get("score", ""), e.get("text", ""),
                   file_link(f["url"], f["file"], SITE) if f else ""))

    def upload(self, user, body, content_type):
        parts = {}
        for part in body.split(b"--" + content_type.split("boundary=")[1].encode("ascii"))[1:-1]:
            head, _, content = part.partition(b"\r\n\r\n")
            head = head.decode("gb18030")
            parts[re.search(r' name="([^"]*)"', head).group(1)] = (head, content[:-2])
        name = re.search(r'filename="([^"]*)"', parts["upfile"][0]).group(1)
        self.uploads[parts["filename"][1].decode("gb18030")] = (re.split(r"[\\/]", name)[-1], parts["upfile"][1])
        return "上传成功"

    def hand_in(self, user, body, content_type):
        form = {k: v[0] for k, v in parse_qs(body.decode("ascii"), encoding="gb18030").items()}
        link = form.get("filename") or form.get("post_homewk_link", "")
        h = {"text": form.get("post_rec_homewk_detail", ""), "link": link, "url": None, "size": 0}
        if link in self.uploads:
            h["name"], content = self.uploads[link]
            h["url"] = self.add_file("handin=%d" % len(self.files), content)
            h["size"] = len(content)
        self.handins[(user, form["course_id"], form["post_id"])] = h
        return "作业提交成功"


PAGES = {
    "/MultiLanguage/lesson/student/MyCourse.jsp": Site.course_list,
    "/MultiLanguage/public/bbs/getnoteid_student.jsp": Site.notices,
    "/MultiLanguage/public/bbs/note_reply.jsp": Site.notice,
    "/MultiLanguage/lesson/student/download.jsp": Site.documents,
    "/MultiLanguage/lesson/student/hom_wk_brw.jsp": Site.assignments,
    "/MultiLanguage/lesson/student/hom_wk_detail.jsp": Site.assignment_detail,
    "/MultiLanguage/lesson/student/hom_wk_view.jsp": Site.assignment_evaluation,
}
FORMS = {
    "/uploadFile/uploadFile.jsp": Site.upload,
    "/lesson/student/hom_wk_handin.jsp": Site.hand_in,
}


class Handler(BaseHTTPRequestHandler):
    site = None

    def log_message(self, *args):
        pass

    def reply(self, code, body, content_type="text/html; charset=utf-8", cookie=None):
        if isinstance(body, str):
            body = ("<html><body>%s</body></html>" % body).encode("utf-8")
        self.send_response(code)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(body)))
        if cookie:
            self.send_header("Set-Cookie", "JSESSIONID=%s; Path=/" % cookie)
        self.end_headers()
        self.wfile.write(body)

    def drop(self, body):
        self.send_response(200)
        self.send_header("Content-Length", str(2 * len(body)))
        self.end_headers()
        self.wfile.write(body)
        time.sleep(0.3)
        self.connection.setsockopt(socket.SOL_SOCKET, socket.SO_LINGER, struct.pack("ii", 1, 0))
        self.connection.close()

    def body(self):
        return self.rfile.read(int(self.headers.get("Content-Length") or 0))

    def handle_request(self):
        url = urlsplit(self.path)
        q = {k: v[0] for k, v in parse_qs(url.query).items()}
        if url.path == "/use_go.jsp":
            form = parse_qs(self.body().decode("latin-1"), encoding="gb18030")
            user = form.get("userid", [""])[0]
            if user in self.site.users and self.site.users[user] == form.get("userpass", [""])[0]:
                token = secrets.token_hex(16)
                self.site.sessions[token] = user
                return self.reply(200, LOGGED_IN, cookie=token)
            return self.reply(200, "用户名或密码错误，登录失败！")
        session = re.search(r"JSESSIONID=(\w+)", self.headers.get("Cookie", ""))
        user = session and self.site.sessions.get(session.group(1))
        if not user:
            return self.reply(403, "请先登录")
        if url.path in PAGES:
            return self.reply(200, PAGES[url.path](self.site, user, q))
        link = url.path + "?" + url.query
        if link in self.site.dropped:
            return self.drop(self.site.files[link])
        if link in self.site.files:
            return self.reply(200, self.site.files[link], "application/octet-stream")
        if url.path in FORMS:
            return self.reply(200, FORMS[url.path](self.site, user, self.body(), self.headers.get("Content-Type", "")))
        self.reply(404, "Not found")

    do_GET = do_POST = handle_request


def main():
    with open(sys.argv[2], encoding="utf-8") as f:
        Handler.site = Site(json.load(f))
    server = ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler)
    print(server.server_address[1], flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
