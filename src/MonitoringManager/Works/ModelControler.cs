/*
 * Places monitored-server models on concentric rings around the origin of a WPF 3D view and keeps
 * their connection lines and ring models in step with them. CreateServerAndConnectionList builds
 * everything from the configured server list. AddNewServer appends one server and recomputes every
 * position, because adding a server changes the spacing on its ring. Positions come from
 * GetArrangedVector and line rotations from GetAngles; both walk the same ring split, so index i
 * in each refers to the same server. Three lists are shared state: servers, connection lines
 * stored as an active/passive pair per server, and ring models. The remaining members look up
 * servers by ID to update pictures, colors and statuses, run connection color storyboards on the
 * window, and build camera storyboards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using ZennoTo.MonitoringManager.Configuration;
using System.Windows.Media.Media3D;
using ZennoTo.BaseComponents;

namespace ZennoTo.MonitoringManager.Works
{
    class ModelControler
    {
        #region "enum"
        /// <summary>
        /// Chosen by GetConnectionMode from a result's response and mapped to a storyboard resource
        /// key in StartConnectionColorAnimation.
        /// </summary>
        public enum ConnectionMode
        {
            None = 0,
            Safe = 1,
            Alerm = 2,
        }
        #endregion


        #region "Fields"
        /// <summary>
        /// Used to create the 3D line and ring models, to look up storyboard resources, and as the
        /// element on which connection storyboards are begun and stopped.
        /// </summary>
        private Window m_window;
        private bool m_isRotateXAdjust;

        /// <summary>
        /// The order matches the layout slots: element i sits at position i from GetArrangedVector.
        /// </summary>
        private List<_2DModelControl> m_serverList = new List<_2DModelControl>();
        /// <summary>
        /// Holds two entries per server in server order, with the active line at 2i and the passive
        /// line at 2i+1. AddNewServer indexes it that way, so this pairing must be kept.
        /// </summary>
        private List<_3DModelControl> m_connectionList = new List<_3DModelControl>();
        /// <summary>
        /// One torus for each ring level reached when the list was built; AddNewServer adds no
        /// rings.
        /// </summary>
        private List<_3DModelControl> m_circleList = new List<_3DModelControl>();

        /// <summary>
        /// Servers per ring before the next ring starts. It must be above zero, because
        /// GetNowCircleCount divides by it.
        /// </summary>
        private int m_maxServerCountPerCircle = 5;

        #endregion

        #region "Properties"
        #endregion

        #region "Constructors"
        public ModelControler(Window window)
        {
            m_window = window;
        }
        public ModelControler(Window window, int maxServerCountPerCircle)
        {
            m_window = window;
            m_maxServerCountPerCircle = maxServerCountPerCircle;
        }
        #endregion


        #region "Publics"

        /// <summary>
        /// Affects only later layout calls; models already placed keep their positions until
        /// CreateServerAndConnectionList or AddNewServer runs.
        /// </summary>
        public void SetMaxServerCountPerCircle(int maxServerCountPerCircle)
        {
            m_maxServerCountPerCircle = maxServerCountPerCircle;
        }

        public void RotateAxisXIfNotExecuteOnceFor2DModels()
        {
        }

        /// <summary>
        /// 負荷状態に基づくリング数を取得する
        /// </summary>
        /// <param name="serverCount">負荷状態取得サーバーの数</param>
        /// <param name="maxServerCount">リング上の最大設置可能台数</param>
        /// <returns></returns>
        private int GetNowCircleCount(int serverCount, int maxServerCount)
        {
            // Ceiling division: 7 servers at 5 per ring give 1 + 1 = 2 rings, and 10 give 2 + 0 =
            // 2. Unlike the ring level in the layout loops, this count is not capped at 3.
            int circleCount = (serverCount / maxServerCount) + ((serverCount % maxServerCount) == 0 ? 0 : 1);
            if (circleCount == 0) circleCount = 1;  //サーバーが無い場合も、リングを一つ表示させる。
            return circleCount;
        }

        /// <summary>
        /// 接続ラインの作成
        /// </summary>
        /// <param name="targetServerList"></param>
        public void CreateServerAndConnectionList(SortedList<string, MMTargetServer> targetServerList, ManagerConfiguration managerConfiguration)
        {
            int serverCount = targetServerList.Count;
            // Returns null when serverCount is 0. It is only indexed inside the server and line
            // loops, which then don't run.
            List<Vector3D> pointerPositionList = GetArrangedVector(serverCount, m_maxServerCountPerCircle);


            //負荷状態取得サーバーが５個以上と場合、それぞれのリング上に貼り付けるモデルのX軸での回転度を異なる値に設定する。
            int nowCircleLevel = 1;
            int nowCircleCount = 0;
            int nowServerCount = 0;
            nowCircleCount = GetNowCircleCount(serverCount, m_maxServerCountPerCircle);
            int serverAngelValueX = 0;
            // The ring count only picks the X tilt shared by all servers: one ring gives 57, two
            // give 72, and three or more give 81. So 7 servers at 5 per ring use 72.
            if (nowCircleCount <= 1)
            {
                serverAngelValueX = 57;
            }
            else if (nowCircleCount == 2)
            {
                serverAngelValueX = 72;
            }
            else
            {
                serverAngelValueX = 81;
            }

            //負荷状態取得サーバーリストの作成
            this.m_serverList.Clear();
            _2DModelControl serverModel;
            // nowServerCount is the slot on the current ring, and passing the per-ring maximum
            // starts the next ring. At 5 per ring, servers 1–5 get level 1, 6–10 get level 2, and
            // all later ones get level 3. The level stops at 3 even though GetArrangedVector keeps
            // adding rings further out.
            for (int i = 0; i < serverCount; i++)
            {
                nowServerCount++;

                //リングレベルの移動
                if (nowServerCount > m_maxServerCountPerCircle)
                {
                    if (nowCircleLevel < 3) nowCircleLevel++;       //240を超えた表示不可
                    nowServerCount = 1;
                }
                // Values[i] follows the sorted key order of targetServerList, which fixes each
                // server's slot; the picture comes from the configuration by ServerID.
                serverModel = new _2DModelControl(targetServerList.Values[i], managerConfiguration.GetMManagerServerPicture(targetServerList.Values[i].ServerID));

                //モデルの自転効果（各リングでの回転角度の調整）
                serverModel.Rotate(_2DModelControl.RotateAxisType.x, serverAngelValueX);
                // Index i here and angles[i] below come from the same ring split, so the model and
                // its two lines share one slot.
                serverModel.Move(pointerPositionList[i]);
                serverModel.ApplyTransform();
                serverModel.CircleNumber = nowCircleLevel;  //どのリング上に貼付けられているか
                m_serverList.Add(serverModel);
            }

            //負荷状態取得サーバーの回転度の調整
            m_isRotateXAdjust = false;

            //接続ラインの作成
            List<double> angles = GetAngles(serverCount, m_maxServerCountPerCircle);
            this.m_connectionList.Clear();
            // The counters are reset because the line loop repeats the same ring walk as the
            // server loop.
            nowCircleLevel = 1;
            nowServerCount = 0;

            _3DModelControl activeConnectionModel;
            _3DModelControl passiveConnectionModel;
            for (int i = 0; i < serverCount; i++)
            {
                nowServerCount++;

                //リングレベルの移動
                if (nowServerCount > m_maxServerCountPerCircle)
                {
                    if (nowCircleLevel < 3) nowCircleLevel++;               //240を超えた表示不可
                    nowServerCount = 1;
                }

                //２リング目より、接続ラインを延長させる
                double extensibilityScaleZ = 1 + 0.3 * (nowCircleLevel - 1);
                double adjustPointX;
                double adjustPointY;
                // The adjust point is an offset of length 0.03 at angles[i], which is
                // perpendicular to the direction from the origin to the server.
                GetAdjustPoint(angles[i], out adjustPointX, out adjustPointY);

                //送信用外交ライン(青or緑)
                activeConnectionModel = new _3DModelControl(m_window, "ActiveConnection", targetServerList.Values[i].ServerID);
                if (nowCircleLevel > 1) activeConnectionModel.Scale(1, extensibilityScaleZ, 1);
                activeConnectionModel.Rotate(_3DModelControl.RotateAxisType.z, angles[i]);
                activeConnectionModel.Move((pointerPositionList[i].X + adjustPointX) * 1 / 2, (pointerPositionList[i].Y + adjustPointY) * 1 / 2, -0.04);
                activeConnectionModel.ApplyTransform();
                m_connectionList.Add(activeConnectionModel);

                //受信用外交ライン(青or緑)
                passiveConnectionModel = new _3DModelControl(m_window, "PassiveConnection", targetServerList.Values[i].ServerID);
                if (nowCircleLevel > 1) passiveConnectionModel.Scale(1, extensibilityScaleZ, 1);
                passiveConnectionModel.Rotate(_3DModelControl.RotateAxisType.z, angles[i]);
                passiveConnectionModel.Move((pointerPositionList[i].X - adjustPointX) * 1 / 2, (pointerPositionList[i].Y - adjustPointY) * 1 / 2, -0.04);
                passiveConnectionModel.ApplyTransform();
                m_connectionList.Add(passiveConnectionModel);
            }

            m_circleList.Clear();
            _3DModelControl circleModel;
            // After the line loop, nowCircleLevel holds the last ring reached. One torus is made
            // per used ring, named torus1, torus2 and torus3; a ring belongs to no server, so its
            // ID is 0 and an empty list still gets its one ring.
            for (int i = 0; i < nowCircleLevel; i++)
            {
                circleModel = new _3DModelControl(m_window, string.Format("torus{0}",(i + 1)), 0);
                circleModel.Move(0, 0, -0.03);
                circleModel.ApplyTransform();
                m_circleList.Add(circleModel);
            }
        }
        /// <summary>
        /// 回転軸調整のためのポイント
        /// </summary>
        /// <param name="angle"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        private void GetAdjustPoint(double angle, out double x, out double y)
        {
            // Negative angles from GetAngles are first moved into 0–360. For example, -90 becomes
            // 270, which gives (0, -0.03) up to floating-point error.
            double tempAngle = angle < 0 ? angle + 360 : angle;     //正に強制
            double newAngle = Math.PI * tempAngle / 180;            //度からラジアンへ
            x = 0;
            y = 0;
            x = Math.Cos(newAngle) * 0.03;
            y = Math.Sin(newAngle) * 0.03;
        }

        /// <summary>
        /// 監視対象サーバーの追加
        /// </summary>
        /// <param name="targetServer"></param>
        /// <param name="serverModel"></param>
        /// <param name="activeConnectionModel"></param>
        /// <param name="passiveConnectionModel"></param>
        public void AddNewServer(MMTargetServer targetServer, out _2DModelControl serverModel, out _3DModelControl activeConnectionModel, out _3DModelControl passiveConnectionModel)
        {
            //負荷状態取得サーバーが５個以上と場合、それぞれのリング上に貼り付けるモデルのX軸での回転度を異なる値に設定する。
            // The tilt follows the ring count with the new server, which is added below.
            int nowCircleCount = GetNowCircleCount(m_serverList.Count + 1, m_maxServerCountPerCircle);

            // Same tilt mapping as in CreateServerAndConnectionList: 57, 72 or 81 for one, two, or
            // three or more rings.
            int serverAngelValueX = 0;
            if (nowCircleCount <= 1)
            {
                serverAngelValueX = 57;
            }
            else if (nowCircleCount == 2)
            {
                serverAngelValueX = 72;
            }
            else
            {
                serverAngelValueX = 81;
            }
            //3Dのサーバモデルの作成と追加
            serverModel = new _2DModelControl(targetServer, new MManagerServerPicture());
            // Added before the layout, so the count, positions and angles include it and the new
            // server takes the last slot.
            m_serverList.Add(serverModel);
            List<Vector3D> posList = GetArrangedVector(m_serverList.Count, m_maxServerCountPerCircle);

            //全てのサーバーの回転角度,移動先の調整
            int nowCircleLevel = 1;
            int nowServerCount = 0;
            // Every server is placed again, because the count changes the spacing. On a single
            // ring, going from 4 to 5 servers changes the step from 90 to 72, so every server but
            // the first moves. Each model's transform is cleared before it is rebuilt.
            for (int i = 0; i < m_serverList.Count; i++)
            {
                nowServerCount++;
                //リングレベルの移動
                if (nowServerCount > m_maxServerCountPerCircle)
                {
                    if (nowCircleLevel < 3) nowCircleLevel++;       //240を超えた表示不可
                    nowServerCount = 1;
                }
                m_serverList[i].ClearTransform();
                m_serverList[i].Rotate(_2DModelControl.RotateAxisType.x, serverAngelValueX);
                m_serverList[i].Move(posList[i]);
                m_serverList[i].CircleNumber = nowCircleLevel;
                m_serverList[i].ApplyTransform();
            }

            //接続ラインの作成
            List<double> angles = GetAngles(m_serverList.Count, m_maxServerCountPerCircle);
            //送信用外交ライン(青or緑)
            activeConnectionModel = new _3DModelControl(m_window, "ActiveConnection", targetServer.ServerID);
            // The new pair is appended at 2(n-1) and 2(n-1)+1, matching the new server's index
            // n-1. This holds only if m_connectionList already had exactly two entries for each
            // earlier server.
            m_connectionList.Add(activeConnectionModel);
            //受信用外交ライン(青or緑)
            passiveConnectionModel = new _3DModelControl(m_window, "PassiveConnection", targetServer.ServerID);
            m_connectionList.Add(passiveConnectionModel);

            //全ての接続ラインの回転角度,移動先の調整
            nowCircleLevel = 1;
            nowServerCount = 0;
            for (int i = 0; i < m_serverList.Count; i++)
            {
                nowServerCount++;

                //リングレベルの移動
                if (nowServerCount > m_maxServerCountPerCircle)
                {
                    // Unlike the server loop above, the level is not capped at 3 here. So lines on
                    // a fourth ring scale by 1.9, the same factor GetArrangedVector uses for that
                    // ring's radius.
                    nowCircleLevel++;           //リング[nth]のラインを基準に他のリングも配置
                    nowServerCount = 1;
                }

                //２リング目より、接続ラインを延長させる
                double extensibilityScaleZ = 1 + 0.3 * (nowCircleLevel - 1);
                double adjustPointX;
                double adjustPointY;
                GetAdjustPoint(angles[i], out adjustPointX, out adjustPointY);

                // The even index is the active line and the odd index the passive one. Both get
                // the same scale, rotation and offsets as in CreateServerAndConnectionList.
                m_connectionList[i * 2].ClearTransform();
                if (nowCircleLevel > 1) m_connectionList[i * 2].Scale(1, extensibilityScaleZ, 1);
                m_connectionList[i * 2].Rotate(_3DModelControl.RotateAxisType.z, angles[i]);
                m_connectionList[i * 2].Move((posList[i].X + adjustPointX) * 1 / 2, (posList[i].Y + adjustPointY) * 1 / 2, -0.04);
                m_connectionList[i * 2].ApplyTransform();

                m_connectionList[i * 2 + 1].ClearTransform();
                if (nowCircleLevel > 1) m_connectionList[i * 2 + 1].Scale(1, extensibilityScaleZ, 1);
                m_connectionList[i * 2 + 1].Rotate(_3DModelControl.RotateAxisType.z, angles[i]);
                m_connectionList[i * 2 + 1].Move((posList[i].X - adjustPointX) * 1 / 2, (posList[i].Y - adjustPointY) * 1 / 2, -0.04);
                m_connectionList[i * 2 + 1].ApplyTransform();
            }
        }

        /// <summary>
        /// 2Dのすべてのモデルの回転
        /// </summary>
        /// <param name="angle"></param>
        public void RotateAll2DModel(double angle)
        {
            foreach (_2DModelControl serverModel in m_serverList)
            {
                // Rotates each server model about the Z axis by the given angle; no ClearTransform
                // is called first.
                serverModel.Rotate(new Vector3D(0, 0, 1), angle, true);
                serverModel.ApplyTransform();
            }
        }

        /// <summary>
        /// Returns the controller's own list, not a copy, so a caller's changes alter the state
        /// that the layout methods index into.
        /// </summary>
        public List<_3DModelControl> GetConnectionList()
        {
            return m_connectionList;
        }

        /// <summary>
        /// Also returns the live list rather than a copy.
        /// </summary>
        public List<_2DModelControl> GetServerList()
        {
            return m_serverList;
        }

        /// <summary>
        /// Linear search that returns the first model with that ID, or null when none matches.
        /// </summary>
        public _2DModelControl GetServerModel(int serverID)
        {
            _2DModelControl serverModel = null;
            foreach (_2DModelControl targetModel in m_serverList)
            {
                if (targetModel.ServerID == serverID)
                {
                    serverModel = targetModel;
                    break;
                }
            }

            return serverModel;
        }

        /// <summary>
        /// Also returns the live list rather than a copy.
        /// </summary>
        public List<_3DModelControl> GetCircleList()
        {
            return m_circleList;
        }

        /// <summary>
        /// 指定モデルを、指定された座標へ移動させる
        /// </summary>
        /// <param name="serverID"></param>
        /// <param name="vector"></param>
        public void MoveModel(int serverID, Vector3D vector)
        {
            // Only the first model with the ID is moved; nothing happens when none matches.
            foreach (_2DModelControl model in m_serverList)
            {
                if (model.ServerID == serverID)
                {
                    model.Move(vector);
                    model.ApplyTransform();
                    break;
                }
            }
        }

        /// <summary>
        /// 指定した接続ラインのカラーアニメーションを開始させる
        /// </summary>
        /// <param name="serverID"></param>
        /// <param name="mode"></param>
        public void StartConnectionColorAnimation(int serverID, ConnectionMode mode, ActionDirection direction)
        {
            // None maps to gray and Alerm to red. Safe, like any other value, maps to blue for
            // Active and to green for the other direction.
            string resourceKey = string.Empty;

            //ConnectionMode.Safe => 送信は青、受信は緑に表示させる仕様のため、分ける必要がある。
            switch (mode)
            {
                case ConnectionMode.None:
                    resourceKey = "connectionGrayAnimation";
                    break;
                case ConnectionMode.Safe:
                    resourceKey = direction == ActionDirection.Active ? "connectionActiveBlueAnimation" : "connectionActiveGreenAnimation";
                    break;
                case ConnectionMode.Alerm:
                    resourceKey = "connectionActiveRedAnimation";
                    break;
                default:
                    resourceKey = direction == ActionDirection.Active ? "connectionActiveBlueAnimation" : "connectionActiveGreenAnimation";
                    break;
            }
            // TryFindResource returns null instead of throwing when the key is missing.
            Storyboard storyboard = m_window.TryFindResource(resourceKey) as Storyboard;
            string model3DName;
            foreach (_3DModelControl connectionModel in m_connectionList)
            {
                // The direction also picks which of the server's two lines is animated: the active
                // line for Active, the passive line otherwise.
                model3DName = direction == ActionDirection.Active ? String.Format("Server{0}ActiveConnection", serverID) : String.Format("Server{0}PassiveConnection", serverID);
                // The match depends on line model names of the form Server{ID}ActiveConnection or
                // Server{ID}PassiveConnection, and only the first match is animated.
                if (connectionModel.Name == model3DName)
                {
                    // The storyboard is a fresh copy from the window resources, which has no name
                    // scope of its own, so it is begun on the window where the line's name is
                    // registered. The line's previous copy is stopped so its clock does not run on.
                    Storyboard.SetTargetName(storyboard, connectionModel.Name);
                    if (connectionModel.MovingStoryboard != null)
                    {
                        connectionModel.MovingStoryboard.Stop(m_window);
                    }
                    connectionModel.MovingStoryboard = storyboard;
                    // Beginning with isControllable set to true is what lets the later
                    // Stop(m_window) calls halt this storyboard.
                    connectionModel.MovingStoryboard.Begin(m_window, true);
                    break;
                }
            }
        }

        /// <summary>
        /// 全てのサーバまでの接続ライン上に表示された外延体の塗りつぶしカラー矩形を緑アニメーションを停止させる
        /// </summary>
        public void StopAllConnectionColorAnimation()
        {
            // Stops each stored storyboard on the window but leaves the reference on the model.
            foreach (_3DModelControl connectionModel in m_connectionList)
            {
                if (connectionModel.MovingStoryboard != null)
                {
                    connectionModel.MovingStoryboard.Stop(m_window);
                }
            }
        }

        /// <summary>
        /// 全ての２Dモデルの動きを解除する
        /// </summary>
        public void StopAll2DModelAnimation()
        {
            foreach(_2DModelControl serverModel in m_serverList)
            {
                serverModel.StopAnimation();
            } 
        }
        #endregion

        #region "Privates"

        /// <summary>
        /// ベクトルリストから角度を取得
        /// </summary>
        /// <param name="vectorList"></param>
        /// <returns></returns>
        private List<double> GetAngles(List<Vector3D> vectorList)
        {
            // Returns radians from 0 to π taken from X alone, whereas the other overload returns
            // degrees.
            List<double> angles = new List<double>();
            foreach (Vector3D vector in vectorList)
            {
                angles.Add(Math.Acos(vector.X));
            }
            return angles;
        }

        /// <summary>
        /// 一つのリングの取得角度を取得
        /// </summary>
        /// <param name="pointCount"></param>
        /// <param name="maxCountPerCircle"></param>
        /// <returns></returns>
        private List<double> GetAngles(int pointCount, int maxCountPerCircle)
        {
            // Splits pointCount into the same rings as GetArrangedVector and returns one rotation
            // in degrees per point: 90 minus that point's layout angle. So each value pairs with
            // the same index in the position list. For example, 4 points on one ring give 90, 0,
            // -90 and -180.
            List<double> angles = new List<double>();

            List<int> circleList = new List<int>();
            int tempPointCount = pointCount;
            while (tempPointCount > maxCountPerCircle)
            {
                circleList.Add(maxCountPerCircle);
                tempPointCount -= maxCountPerCircle;
            }
            if (tempPointCount > 0) circleList.Add(tempPointCount);

            int count = 0;
            int maxCount;
            int circleAngle;
            int targetCircleAngle;
            int level;
            foreach (int thisCount in circleList)
            {
                for (int i = 0; i < thisCount; i++)
                {
                    // With more than one ring, every ring uses maxCountPerCircle for its spacing,
                    // so a partly filled outer ring keeps the inner ring's step; with one ring,
                    // the actual count sets the step.
                    maxCount = circleList.Count > 1 ? maxCountPerCircle : thisCount;    //リングは複数用意されたら、リング上の台数を考慮(maxCountPerCircleを利用する)
                    // 360 / maxCount is integer division: at 7 per ring the step is 51, so the
                    // last gap is 54.
                    circleAngle = 360 / maxCount * i;
                    targetCircleAngle = 360 / maxCount * (i + 1);
                    // With several rings, ring k (counting from 0) is shifted by step / ringCount
                    // * k, the same offset GetArrangedVector adds. For 7 points at 5 per ring, the
                    // step is 72 and ring 2 is shifted by 36, giving 54 and -18.
                    level = count == 0 ? 90 : 90 - ((targetCircleAngle - circleAngle) / circleList.Count * count);
                    circleAngle = -(360 / maxCount * i) + level;
                    angles.Add(circleAngle);
                }
                count++;
            }
            return angles;
        }

        /// <summary>
        /// 負荷状態の取得されるサーバーが増える時、それに合わるポインターのX,Y座標を算出する。
        /// </summary>
        /// <param name="pointCount"></param>
        /// <returns></returns>
        private List<Vector3D> GetArrangedVector(int pointCount, int maxCountPerCircle)
        {
            // Zero or negative counts give null, not an empty list.
            if (pointCount <= 0) return null;

            List<Vector3D> vectorList = new List<Vector3D>();

            //何リング準備する必要があるのかを算出する。
            List<int> circleList = new List<int>();
            int tempPointCount = pointCount;
            // While more than one ring's worth of points remains, a full ring is added, and the
            // rest forms the last ring; 12 points at 5 per ring give 5, 5 and 2.
            while (tempPointCount > maxCountPerCircle)
            {
                circleList.Add(maxCountPerCircle);
                tempPointCount -= maxCountPerCircle;
            }
            if (tempPointCount > 0) circleList.Add(tempPointCount);

            //ポイント
            double x;
            double y;
            int count = 0;
            foreach (int thisCount in circleList)
            {
                for (int i = 0; i < thisCount; i++)
                {
                    //(リング/2)区間ごとに変更
                    int maxCount = circleList.Count > 1 ? maxCountPerCircle : thisCount;    //リングは複数用意された時、リング上の台数を考慮(maxCountPerCircleを利用する)
                    int circleAngle = 360 / maxCount * i;                                   //リング上の角度
                    int targetCircleAngle = 360 / maxCount * (i + 1);                       //リング上の対象偏角を求める
                    int level = ((count == 0) ? 0 : (targetCircleAngle - circleAngle) / circleList.Count * count);   //１区間（角度）を何段階かに分けるとき、１段階は角度はいくつがよいのかの計算
                    // For 7 points at 5 per ring, ring 1 stays at 0, 72, 144, 216 and 288, and
                    // ring 2 lands at 36 and 108.
                    circleAngle += level;

                    // The quadrant branches and sign flips below amount to (cos θ, -sin θ) times
                    // the ring factor, where θ is circleAngle in degrees. Four points on one ring
                    // give (1, 0), (0, -1), (-1, 0) and (0, 1). The angle 108 on ring 2 gives
                    // about (-0.40, -1.24).
                    double rad = Math.PI * (circleAngle % 90) / 180;            //90度の偏角を利用するため、90の余りで角を計算する。
                    // Ring index 0, 1, 2 and 3 give radii of 1.0, 1.3, 1.6 and 1.9; this factor
                    // has no cap.
                    double extensibilityScaleZ = 1 + 0.3 * (count);             //２リング目より、判別ポインターを延長させる
                    if ((circleAngle >= 0 && circleAngle < 90) ||
                        (circleAngle >= 180 && circleAngle < 270))
                    {
                        x = Math.Cos(rad) * extensibilityScaleZ;
                        y = Math.Sin(rad) * extensibilityScaleZ;
                    }
                    else
                    {
                        x = Math.Sin(rad) * extensibilityScaleZ;
                        y = Math.Cos(rad) * extensibilityScaleZ;
                    }
                    if (circleAngle >= 90 && circleAngle <= 270)
                    {
                        //左右
                        x = -1 * x;
                    }

                    if (circleAngle >= 0 && circleAngle <= 180)
                    {
                        //上下
                        y = -1 * y;
                    }
                    vectorList.Add(new Vector3D(x, y, 0));
                }
                count++;
            }
            return vectorList;
        }

        /// <summary>
        /// サーバーの情報を表示する際のカメラ移動アニメーションを作成
        /// </summary>
        /// <param name="camera"></param>
        /// <param name="endPoint"></param>
        /// <returns></returns>
        public Storyboard CreateStoryboardSphereCloseup(ProjectionCamera camera, Point3D endPoint)
        {
            // Builds a camera move without starting it, using two linear key frames. By 0.3 s the
            // position backs away one unit on each axis, in the direction of the coordinate's
            // sign, with a zero coordinate going to -1. By 0.9 s it reaches endPoint. Starting
            // from (0, 0, 5), the first key is (-1, -1, 6).
            Point3DAnimationUsingKeyFrames ani = new Point3DAnimationUsingKeyFrames();

            // Keyframe for hitting the start point.
            LinearPoint3DKeyFrame PerspectiveKeyPoint = new LinearPoint3DKeyFrame();
            PerspectiveKeyPoint.Value = new Point3D(
                camera.Position.X > 0 ? camera.Position.X + 1 : camera.Position.X - 1,
                camera.Position.Y > 0 ? camera.Position.Y + 1 : camera.Position.Y - 1,
                camera.Position.Z > 0 ? camera.Position.Z + 1 : camera.Position.Z - 1);
            PerspectiveKeyPoint.KeyTime = new TimeSpan(0, 0, 0, 0, 300); // 0.3 second.

            // Keyframe for hitting the target point.
            LinearPoint3DKeyFrame finalkeyPoint = new LinearPoint3DKeyFrame();
            finalkeyPoint.Value = endPoint;
            finalkeyPoint.KeyTime = new TimeSpan(0, 0, 0, 0, 900); // 0.9 seconds.

            // Add keyframes to the collection.
            ani.KeyFrames.Add(PerspectiveKeyPoint);
            ani.KeyFrames.Add(finalkeyPoint);

            // Set properties on the storyboard.
            Storyboard sb = new Storyboard();
            // The animations target an element named camera, so the storyboard must be begun in a
            // scope where that name is registered.
            Storyboard.SetTargetName(ani, "camera");
            Storyboard.SetTargetProperty(ani, new PropertyPath(ProjectionCamera.PositionProperty));
            sb.Children.Add(ani);

            // The look direction turns from its current value to (0, 0, -0.2) over the same 0.9 s
            // as the position.
            Vector3DAnimation la = new Vector3DAnimation
            {
                From = camera.LookDirection,
                To = new Vector3D(0, 0, -0.2),
                Duration = new Duration(new TimeSpan(0, 0, 0, 0, 900))
            };
            Storyboard.SetTargetName(la, "camera");
            Storyboard.SetTargetProperty(la, new PropertyPath(ProjectionCamera.LookDirectionProperty));
            sb.Children.Add(la);
            return sb;
        }

        /// <summary>
        /// 3f Storyboard - 元の座標へ戻るアニメーション
        /// 　 カメラの設定はすべて写真が表示される前に保存しておき
        /// 　 このメソッド内では取得しない。
        /// </summary>
        /// <param name="camera"></param>
        /// <param name="beforeMovingCameraPosition"></param>
        /// <returns></returns>
        public Storyboard CreateStoryboardSphereLongShot(ProjectionCamera camera, Point3D beforeMovingCameraPosition, Vector3D beforeMovingCameraLookDirection)
        {
            // Both animations take 0.6 s and start From the camera's values at the moment this
            // method runs. If the camera moves before Begin, it jumps back to those values first.
            Storyboard sb = new Storyboard();
            Point3DAnimation recover = new Point3DAnimation
            {
                From = camera.Position,
                To = beforeMovingCameraPosition,
                Duration = new Duration(new TimeSpan(0, 0, 0, 0, 600))
            };
            Storyboard.SetTargetName(recover, "camera");
            Storyboard.SetTargetProperty(recover, new PropertyPath(ProjectionCamera.PositionProperty));
            sb.Children.Add(recover);

            Vector3DAnimation resetdirection = new Vector3DAnimation
            {
                From = camera.LookDirection,
                To = beforeMovingCameraLookDirection,
                Duration = new Duration(new TimeSpan(0, 0, 0, 0, 600))
            };
            Storyboard.SetTargetName(resetdirection, "camera");
            Storyboard.SetTargetProperty(resetdirection, new PropertyPath(ProjectionCamera.LookDirectionProperty));
            sb.Children.Add(resetdirection);

            return sb;
        }

        /// <summary>
        /// 指定のサーバーの画像を単色に切り替え
        /// </summary>
        /// <param name="resultList">サーバリソースの状態結果一覧</param>
        /// <param name="result">単一サーバリソースの状態結果(TargetServerID, StartTime, EndTime, etc...)</param>
        /// <param name="targetServerID">モデル切り替え対象のサーバのID</param>
        public void UpdateServerModelStatus(System.Collections.ArrayList resultList, ZennoTo.Interop.ResultGeneral result, int targetServerID)
        {
            // Only the first model with the ID is updated. Its connection line is then animated
            // with the mode derived from result.Response, and the line is chosen by
            // result.ActionDirection.
            for (int i = 0; i < m_serverList.Count; i++)
            {
                if (m_serverList[i].ServerID == targetServerID)
                {
                    m_serverList[i].UpdateResult(resultList, result);
                    StartConnectionColorAnimation(m_serverList[i].ServerID, GetConnectionMode(result), result.ActionDirection);
                    break;
                }
            }
        }

        /// <summary>
        /// 接続線のモード確認(安全、アラーム、無し）
        /// </summary>
        /// <param name="result">取得したサーバリソースの状態結果</param>
        /// <returns></returns>
        private ConnectionMode GetConnectionMode(ZennoTo.Interop.ResultGeneral result)
        {
            // CompleteFailure maps to Alerm, DontDo maps to None, and every other response maps to
            // Safe.
            ConnectionMode mode = ConnectionMode.None;
            if (result.Response == ActionResultType.CompleteFailure)
            {
                mode = ConnectionMode.Alerm;
            }
            else if (result.Response == ActionResultType.DontDo)
            {
                mode = ConnectionMode.None;
            }
            else
            {
                mode = ConnectionMode.Safe;
            }
            return mode;
        }

        /// <summary>
        /// 指定したサーバのサーバー状態取得間隔が削除されたことをアイコンへ反映させる。
        /// </summary>
        /// <param name="serverID"></param>
        /// <param name="deleteAction"></param>
        public void DeleteActionSettingOnTargetServer(int serverID, MMAction deleteAction)
        {
            // Only the first model with the ID is changed; any exception is logged at level 1 with
            // its message and swallowed.
            try
            {
                foreach (_2DModelControl serverModel in m_serverList)
                {
                    if (serverModel.ServerID == serverID)
                    {
                        serverModel.DeleteActionSetting(deleteAction);
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                App.g_log.Write(1, e.Message, "ModelControler:DeleteActionSettingOnTargetServer");
            }
        }

        /// <summary>
        /// 全モデルのプロパティを更新
        /// </summary>
        /// <param name="serverConfiguration"></param>
        public void UpdateAll2DModel(SortedList<string, MMTargetServer> serverConfiguration)
        {
            // For each configured server, the first model with its ID is updated. Configured
            // servers without a model, and models without a configured server, are left alone.
            foreach (MMTargetServer targetServer in serverConfiguration.Values)
            {
                foreach (_2DModelControl serverModel in m_serverList)
                {
                    if (serverModel.ServerID == targetServer.ServerID)
                    {
                        serverModel.UpdateProperty(targetServer);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// 全モデルの背景色を更新
        /// </summary>
        /// <param name="colorNumber"></param>
        public void UpdateAll2DModelBackColor(int colorNumber)
        {
            foreach (_2DModelControl serverModel in m_serverList)
            {
                serverModel.SetBackgroundColor(colorNumber);
            }
        }

        /// <summary>
        /// 指定2Dモデルの背景色を更新
        /// </summary>
        /// <param name="serverID"></param>
        /// <param name="colorNumber"></param>
        public void Update2DModelBackColor(int serverID, int colorNumber)
        {
            foreach (_2DModelControl serverModel in m_serverList)
            {
                if (serverModel.ServerID == serverID)
                {
                    serverModel.SetBackgroundColor(colorNumber);
                    break;
                }
            }
        }

        /// <summary>
        /// 全モデルの編集ステータスを更新
        /// </summary>
        /// <param name="isEdited"></param>
        public void UpdateAll2DModelEditedStatus(bool isEdited)
        {
            foreach (_2DModelControl serverModel in m_serverList)
            {
                serverModel.SetEditedStatus(isEdited);
            }
        }

        /// <summary>
        /// 指定2Dモデルの状態管理プロパティ（アクション変わり確認用）
        /// </summary>
        /// <param name="serverID"></param>
        /// <param name="isEdited"></param>
        public void Update2DModelEditedStatus(int serverID, bool isEdited)
        {
            // Logs at level 2 before the search, whether or not a model matches.
            App.g_log.Write(2, string.Format("Start ServerInfo_AddNewAction. edited={0}", isEdited), "ModelController::Update2DModelEditedStatus");
            foreach (_2DModelControl serverModel in m_serverList)
            {
                if (serverModel.ServerID == serverID)
                {
                    serverModel.SetEditedStatus(isEdited);
                    break;
                }
            }
        }

        /// <summary>
        /// 指定モデルのアイコン上の画像を更新
        /// </summary>
        /// <param name="serverID"></param>
        /// <param name="serverPicture"></param>
        public void Update2DModelImage(int serverID, MManagerServerPicture serverPicture)
        {
            foreach (_2DModelControl serverModel in m_serverList)
            {
                if (serverModel.ServerID == serverID)
                {
                    serverModel.UpdateServerImage(serverPicture);
                    break;
                }
            }
        }

        /// <summary>
        /// 編集済みのサーバーIDリスト
        /// </summary>
        public List<int> GetEditedServerIDList()
        {
            // Each ID is listed once even if several models share it, in server-list order.
            List<int> editedServerIDList = new List<int>();
            foreach (_2DModelControl serverModel in m_serverList)
            {
                if (serverModel.GetIsEditedProperty())
                {
                    if (!editedServerIDList.Contains(serverModel.ServerID))
                    {
                        editedServerIDList.Add(serverModel.ServerID);
                    }
                }
            }
            return editedServerIDList;
        }

        #endregion
    }
}
