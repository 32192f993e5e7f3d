using HardCore.Blackboard;


namespace GaldaTec.RulesEngine {
    /// <summary>
    /// Handles changing a game state.
    /// </summary>
    public class GameState
    {
        /// <summary>
        /// Null until InitGame, Init or FullPartialStateFromServer assigns it.
        /// </summary>
        public Database state;
        public StaticData staticData;
        private Custodian custodian;
        private IEventProcessor processor;

        public GameState(Custodian custodian, IEventProcessor processor, StaticData staticData)
        {
            this.processor = processor;
            this.staticData = staticData;
            this.custodian = custodian;
        }

        public Custodian Custodian
        {
            get
            {
                return custodian;
            }
        }

        public IEventProcessor Processor
        {
            get
            {
                return processor;
            }
        }
        /// <summary>
        /// First call that the client makes to the
        /// server.  Gets a "fake" state database that node for
        /// node matches the real one.  
        /// </summary>
        /// <param name="serial">serialized database</param>
        public void FullPartialStateFromServer(string serial) {
            state = custodian.DeserializeDatabase(serial);
        }

        /// <summary>
        /// The id is ignored; every client gets the whole state.
        /// </summary>
        public string GetPartialForClient(int id) {
            return custodian.Serialize(state);
        }
        public string FullSerialize() {
            if(state!=null)
                return custodian.Serialize(state);
            return null;
        }

        /// <summary>
        /// Returns whatever the processor returns; on the server a non-null result becomes a new
        /// server request.
        /// </summary>
        public string ProcessEvent(string ev) {
            return processor.ProcessEvent(state, staticData, ev);
        }

        

    }
}
