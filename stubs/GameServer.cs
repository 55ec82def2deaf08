// Stand-in for the game's HTTP server: every route the scripts call, on 127.0.0.1 at a free
// port, with in-memory state per uid. Answers {"code":200,"message":"…","data":…}; a request it
// refuses gets HTTP 400. Image URLs point back at it and are answered with a blank PNG.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading;
using System.Web;

namespace GameServerStandIn
{
    public class GameServer : IDisposable
    {
        public const int WaterSeconds = 600, RipeSeconds = 1800, FruitPerCard = 100, CardsForCardReward = 2;
        static readonly byte[] BlankPng =
        {
            137, 80, 78, 71, 13, 10, 26, 10, 0, 0, 0, 13, 73, 72, 68, 82, 0, 0, 0, 1, 0, 0, 0, 1, 8, 6, 0, 0, 0, 31, 21, 196,
            137, 0, 0, 0, 11, 73, 68, 65, 84, 120, 156, 99, 96, 0, 2, 0, 0, 5, 0, 1, 122, 94, 171, 63, 0, 0, 0, 0, 73, 69,
            78, 68, 174, 66, 96, 130
        };
        static readonly JsonSerializerOptions json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, IncludeFields = true };
        static readonly (string title, string desc, int juzi)[] Prizes =
        {
            ("橘子", "10个", 10), ("橘子", "20个", 20), ("橘子", "5个", 5), ("橘子", "50个", 50), ("橘子", "8个", 8), ("橘子", "30个", 30)
        };
        static readonly string[] CardNames = { "金卡", "银卡", "铜卡", "福卡", "禄卡", "寿卡" };

        class Refusal : Exception
        {
            public Refusal(string message) : base(message) { }
        }

        class Reply
        {
            public int code = 200;
            public string message = "success";
            public object data;
        }

        class Player
        {
            public string uid;
            public bool wx;
            public int ads, videos, reports;
            public DateTime firstDay = DateTime.Today;
            public int[] signAward = new int[7];
            public bool[] signDoubled = new bool[7];
            public int today;
            public Dictionary<int, int> pass = new Dictionary<int, int>();
            public HashSet<int> passDoubled = new HashSet<int>();
            public int[] envStatus = { 1, 1, 1, 1 }, envAward = new int[4];
            public int draws = 3, drawn, juzi;
            public bool harvested;
            public int harvests, fruit, cards;
            public DateTime ripeAt;
            public int turns, selected = 9;
            public bool claimed;
            public int Day => (DateTime.Today - firstDay).Days % 7;
            public int Harvest => 100 + 20 * harvests;
            public int OutTime => Math.Max(0, (int)Math.Ceiling((ripeAt - DateTime.Now).TotalSeconds));
        }

        readonly HttpListener listener = new HttpListener();
        readonly Dictionary<string, Player> players = new Dictionary<string, Player>();
        readonly Dictionary<string, Func<Player, NameValueCollection, Reply>> routes;
        int lastUid = 10000;

        public string Url { get; }

        public GameServer()
        {
            Url = FreeUrl();
            listener.Prefixes.Add(Url);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
            routes = new Dictionary<string, Func<Player, NameValueCollection, Reply>>
            {
                ["login/uid"] = (p, f) => Data(new { uid = Number(p.uid) }),
                ["login/to"] = (p, f) =>
                {
                    Need(f, "code");
                    p.wx = true;
                    return Data(new { uid = Number(p.uid) });
                },
                ["adve/get_state"] = (p, f) => Data(new { type = p.ads++ % 3 + 1 }),
                ["video/in"] = (p, f) => Data(new { count = ++p.videos, type = Need(f, "type") }),
                ["adve/reported"] = (p, f) => Data(new { count = ++p.reports, type = Need(f, "type") }),

                ["red_packet/next"] = (p, f) =>
                {
                    int id = p.pass.Count + 1;
                    p.pass[id] = id % 5 + 1;
                    return Data(new { award = p.pass[id], double_id = id });
                },
                ["red_packet/next_double"] = (p, f) =>
                {
                    int id = int.Parse(Need(f, "double_id"));
                    if (!p.pass.ContainsKey(id) || !p.passDoubled.Add(id)) throw new Refusal("这个红包不能翻倍");
                    return new Reply { message = "翻倍成功，共获得" + p.pass[id] * 2 + "元" };
                },
                ["red_packet/check_today"] = (p, f) => Data(new { status = p.today > 0 }),
                ["red_packet/today"] = (p, f) =>
                {
                    if (p.today == 0) p.today = p.Day + 2;
                    return Data(new { award = p.today });
                },
                ["red_packet/info"] = (p, f) => Data(Enumerable.Range(0, 4).Select(i => new { list = i + 1, status = p.envStatus[i], award = p.envAward[i] })),
                ["red_packet/get"] = (p, f) =>
                {
                    int i = Envelope(f);
                    if (p.envStatus[i] != 1) throw new Refusal("红包已经打开了");
                    p.envStatus[i] = 2;
                    p.envAward[i] = i + 1;
                    return Data(new { award = p.envAward[i] });
                },
                ["red_packet/double_four"] = (p, f) =>
                {
                    int i = Envelope(f);
                    if (p.envStatus[i] != 2) throw new Refusal("这个红包不能翻倍");
                    p.envStatus[i] = 3;
                    p.envAward[i] *= 2;
                    return Data(new { award = p.envAward[i] });
                },

                ["choujiang/info"] = (p, f) => Data(new { count = p.draws, list = Prizes.Select((x, i) => Prize(i)) }),
                ["choujiang/draw"] = (p, f) =>
                {
                    if (p.draws <= 0) throw new Refusal("今天没有次数了");
                    p.draws--;
                    int i = p.drawn++ % Prizes.Length;
                    p.juzi += Prizes[i].juzi;
                    return Data(new { juzi = Prizes[i].juzi, info = Prize(i), num = p.draws });
                },
                ["choujiang/double_juzi"] = (p, f) =>
                {
                    int num = int.Parse(Need(f, "num"));
                    p.juzi += num;
                    return new Reply { message = "翻倍成功，获得" + num * 2 + "个橘子" };
                },

                ["tuixy/go"] = (p, f) => Data(new { kill = Card(p.turns++) }),
                ["tuixy/random_card"] = (p, f) => Data(Enumerable.Range(0, int.Parse(Need(f, "num"))).Select(i => Card(p.turns++)).ToList()),
                ["tuixy/page"] = (p, f) => Data(new
                {
                    page = new[] { (9, 0), (1, 4), (2, 16), (3, 64) }.Select(r => new
                    {
                        tmp_id = r.Item1,
                        number = r.Item2,
                        card_num = p.cards + "/" + CardsForCardReward,
                        bg = Image("reward" + r.Item1),
                        child = Enumerable.Range(1, r.Item2).Select(n => Pieces(r.Item1, p) >= n
                            ? (object)new { number = n, show_img = Image("piece" + n) } : new { number = n })
                    })
                }),
                ["tuixy/select"] = (p, f) =>
                {
                    p.selected = int.Parse(Need(f, "type"));
                    return Data(new { selected = p.selected });
                },
                ["tuixy/submit"] = (p, f) =>
                {
                    int tap = int.Parse(Need(f, "tap"));
                    if (!p.wx) return Data(new { status = 1 });
                    if (tap == 1) return Data(new { status = 3, url = Image("prize1") });
                    if (tap == 9 && p.cards < CardsForCardReward)
                        return new Reply { message = "卡片不够，还差" + (CardsForCardReward - p.cards) + "张", data = new { status = 5 } };
                    if (tap == 9 || tap == 2 && !p.claimed) return Data(new { status = 4 });
                    if (tap == 2) return new Reply { message = "已经兑换过了", data = new { status = 5 } };
                    return Data(new { status = 2 });
                },
                ["tuixy/ssubmit"] = (p, f) =>
                {
                    int tap = int.Parse(Need(f, "tap"));
                    if (tap == 9 && p.cards >= CardsForCardReward) p.cards -= CardsForCardReward;
                    else if (tap == 2 && !p.claimed) p.claimed = true;
                    else return new Reply { code = 400, message = "不能兑换这个奖品" };
                    return new Reply { message = "兑换成功" };
                },

                ["guoyuan/info"] = (p, f) => Data(new
                {
                    water = WaterSeconds, max = p.Harvest, is_draw = p.harvested ? 0 : 1, my_award = p.fruit, out_time = p.OutTime
                }),
                ["guoyuan/put_water"] = (p, f) =>
                {
                    p.ripeAt = p.ripeAt.AddSeconds(-WaterSeconds);
                    return Data(new { out_time = p.OutTime });
                },
                ["guoyuan/draw"] = (p, f) =>
                {
                    if (p.harvested && p.OutTime > 0) throw new Refusal("果子还没成熟");
                    int award = p.Harvest;
                    p.harvested = true;
                    p.harvests++;
                    p.fruit += award;
                    p.ripeAt = DateTime.Now.AddSeconds(RipeSeconds);
                    return Data(new { award, time = p.OutTime, new_award = p.Harvest });
                },
                ["guoyuan/turn_card"] = (p, f) => Data(new { card = p.fruit / FruitPerCard }),
                ["guoyuan/turn"] = (p, f) =>
                {
                    int cards = p.fruit / FruitPerCard;
                    p.fruit -= cards * FruitPerCard;
                    p.cards += cards;
                    return Data(new { award = p.fruit, card = "兑换成功，获得" + cards + "张卡片" });
                },

                ["sign/info"] = (p, f) => Data(Enumerable.Range(0, 7).Select(i => new
                {
                    is_today = i == p.Day, sign = p.signAward[i] > 0 ? 1 : 0, @double = p.signDoubled[i] ? 1 : 0, award = p.signAward[i]
                })),
                ["sign/go"] = (p, f) =>
                {
                    if (p.signAward[p.Day] == 0) p.signAward[p.Day] = p.Day + 1;
                    return Data(new { award = p.signAward[p.Day] });
                },
                ["sign/double"] = (p, f) =>
                {
                    if (p.signAward[p.Day] == 0 || p.signDoubled[p.Day]) throw new Refusal("今天不能翻倍");
                    p.signDoubled[p.Day] = true;
                    return new Reply { message = "翻倍成功，获得" + p.signAward[p.Day] * 2 + "元" };
                },
            };
        }

        /// <summary>An address on 127.0.0.1 at a port that is free now.</summary>
        public static string FreeUrl()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            return url;
        }

        static Reply Data(object data) => new Reply { data = data };
        static object Number(string uid) => int.TryParse(uid, out var n) ? n : (object)uid;
        string Image(string name) => Url + "img/" + name + ".png";
        object Prize(int i) => new { icon = Image("prize" + i), title = Prizes[i].title, desc = Prizes[i].desc };
        object Card(int turn) => new { icon = Image("card" + turn % CardNames.Length), title = CardNames[turn % CardNames.Length], desc = "第" + (turn + 1) + "张" };
        static int Pieces(int tmpId, Player p) => tmpId == 3 ? Math.Min(64, p.turns) : 64;

        static string Need(NameValueCollection f, string name) =>
            string.IsNullOrEmpty(f[name]) ? throw new Refusal("缺少参数 " + name) : f[name];

        static int Envelope(NameValueCollection f)
        {
            int id = int.Parse(Need(f, "r_id"));
            if (id < 1 || id > 4) throw new Refusal("没有这个红包");
            return id - 1;
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        void Handle(HttpListenerContext context)
        {
            var path = context.Request.Url.AbsolutePath.Trim('/');
            using var response = context.Response;
            response.KeepAlive = false;
            if (path.StartsWith("img/"))
            {
                response.ContentType = "image/png";
                response.OutputStream.Write(BlankPng);
                return;
            }
            var fields = HttpUtility.ParseQueryString(context.Request.Url.Query);
            if (context.Request.HttpMethod == "POST")
                fields.Add(HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd()));
            Reply reply;
            lock (players)
            {
                try
                {
                    if (!routes.TryGetValue(path, out var route)) throw new Refusal("没有这个接口 " + path);
                    var uid = fields["uid"];
                    if (string.IsNullOrEmpty(uid)) uid = (++lastUid).ToString();
                    if (!players.TryGetValue(uid, out var player)) players[uid] = player = new Player { uid = uid };
                    reply = route(player, fields);
                }
                catch (Exception e) when (e is Refusal || e is FormatException)
                {
                    reply = new Reply { code = 400, message = e.Message };
                    response.StatusCode = 400;
                }
            }
            response.ContentType = "application/json; charset=utf-8";
            response.OutputStream.Write(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(reply, json)));
        }

        public void Dispose() => listener.Close();
    }
}
